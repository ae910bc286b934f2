// Stand-in for iTween: MoveTo, MoveBy, ShakePosition and RotateBy as a component on the object that
// runs over scaled time (linear easing; 1 s where no time is given; "pingpong" loops forever),
// ends exactly on its target, and sends "oncomplete" to the object when it ends. A new tween of
// the same kind on an object replaces the one running there.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class iTween : MonoBehaviour
{
    string kind, oncomplete;
    Vector3 from, to, amount;
    float time = 1, delay, elapsed;
    bool ping_pong;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i < args.Length; i += 2) hash[((string)args[i]).ToLower()] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        var at = target.transform.position;
        Launch(target, "move", args, at, new Vector3(Arg(args, "x", at.x), Arg(args, "y", at.y), Arg(args, "z", at.z)));
    }

    public static void MoveBy(GameObject target, Hashtable args) =>
        Launch(target, "move", args, target.transform.position, target.transform.position + Amount(args));

    public static void RotateBy(GameObject target, Hashtable args) =>
        Launch(target, "rotate", args, target.transform.eulerAngles, target.transform.eulerAngles + Amount(args) * 360);

    public static void ShakePosition(GameObject target, Hashtable args) =>
        Launch(target, "shake", args, target.transform.position, target.transform.position);

    static float Arg(Hashtable args, string key, float none) => args.ContainsKey(key) ? Convert.ToSingle(args[key]) : none;

    static Vector3 Amount(Hashtable args) => new Vector3(Arg(args, "x", 0), Arg(args, "y", 0), Arg(args, "z", 0));

    static void Launch(GameObject target, string kind, Hashtable args, Vector3 from, Vector3 to)
    {
        foreach (var running in target.components.OfType<iTween>().Where(t => t.kind == kind).ToList()) Destroy(running);
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.from = from;
        tween.to = to;
        tween.amount = Amount(args);
        tween.time = Arg(args, "time", 1);
        tween.delay = Arg(args, "delay", 0);
        tween.ping_pong = (args["looptype"] as string)?.ToLower() == "pingpong";
        tween.oncomplete = args["oncomplete"] as string;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float t = Math.Min((elapsed - delay) / time, 1);
        if (t < 0) return;
        var at = t >= 1 ? to : kind == "shake"
            ? from + new Vector3(amount.x * (Random.value * 2 - 1), amount.y * (Random.value * 2 - 1), amount.z * (Random.value * 2 - 1)) * (1 - t)
            : from + (to - from) * t;
        if (kind == "rotate") transform.eulerAngles = at; else transform.position = at;
        if (t < 1) return;
        if (ping_pong)
        {
            (from, to) = (to, from);
            elapsed = delay;
            return;
        }
        Destroy(this);
        if (oncomplete != null) gameObject.SendMessage(oncomplete);
    }
}
