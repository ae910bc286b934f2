// Stand-in for the Unity engine's devices and services: WWW and WWWForm (real HTTP through the
// runtime's HttpClient), AudioSource, ParticleSystem, Handheld, SystemInfo, the Android JNI bridge
// for java/util/Locale (answered from this machine's culture), and GUILayout, which records what
// OnGUI drew for the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    // The request runs when the WWW is made, so its answer is in by the next frame. A request that
    // fails, or is answered with an error status, sets error.
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        public string text = "";
        public string error;

        public WWW(string url) => Send(new HttpRequestMessage(HttpMethod.Get, url));

        public WWW(string url, byte[] postData, Hashtable headers)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(postData) };
            foreach (DictionaryEntry header in headers)
                request.Content.Headers.TryAddWithoutValidation((string)header.Key, (string)header.Value);
            Send(request);
        }

        void Send(HttpRequestMessage request)
        {
            try
            {
                var response = client.Send(request);
                text = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode) error = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (HttpRequestException e) { error = e.Message; }
        }
    }

    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public Hashtable headers => new Hashtable();
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
        public void AddField(string fieldName, string value) => fields.Add(fieldName + "=" + Uri.EscapeDataString(value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    public class AudioSource : Component
    {
        public void Play() => Debug.Log("(sound) " + gameObject.name);
    }

    public class ParticleSystem : Component
    {
        public Color startColor;
    }

    public enum AndroidActivityIndicatorStyle { Small }

    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
    }

    public static class SystemInfo
    {
        // The DEVICE_ID setting gives it; otherwise this machine's name.
        public static string deviceUniqueIdentifier => Environment.GetEnvironmentVariable("DEVICE_ID") ?? Environment.MachineName;
    }

    public enum SystemLanguage { English, Korean }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() => 0;
    }

    // Only java/util/Locale: getDefault is this machine's culture, US is en-US.
    public class AndroidJavaObject
    {
        readonly CultureInfo locale;
        public AndroidJavaObject(CultureInfo locale) => this.locale = locale;

        public T CallStatic<T>(string methodName) => (T)(object)new AndroidJavaObject(CultureInfo.CurrentCulture);
        public T GetStatic<T>(string fieldName) => (T)(object)new AndroidJavaObject(new CultureInfo("en-US"));
        public T Call<T>(string methodName, params object[] args) =>
            (T)(object)locale.EnglishName.Split(" (")[0];
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(CultureInfo.InvariantCulture) { }
    }

    public static class GUILayout
    {
        public static void Label(string text) => Player.gui.Add(text);

        public static bool Button(string text)
        {
            Player.gui.Add("[" + text + "]");
            return text == Player.gui_click;
        }

        public static void BeginHorizontal() => Player.gui.Add("(");
        public static void EndHorizontal() => Player.gui.Add(")");
    }
}
