// Stand-in for 2D Toolkit: sprites and text meshes, each with a Renderer, and a UI item that the
// host clicks. Art is blank: a sprite is its id.
using System;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour { }

public class tk2dSprite : MonoBehaviour
{
    public int spriteId;
    public Color color = new Color(1, 1, 1);

    void Awake()
    {
        if (renderer == null) gameObject.AddComponent<Renderer>();
    }
}

public class tk2dTextMesh : MonoBehaviour
{
    public string text = "";
    public Color color = new Color(1, 1, 1);

    void Awake()
    {
        if (renderer == null) gameObject.AddComponent<Renderer>();
    }

    public void Commit() { }
}

public class tk2dUIItem : MonoBehaviour
{
    public GameObject sendMessageTarget;
    public string SendMessageOnDownMethodName = "";
    public string SendMessageOnClickMethodName = "";
    public event Action OnClick;

    // As a press and release on the item: the down message, OnClick, then the click message.
    public void SimulateClick()
    {
        if (sendMessageTarget != null && SendMessageOnDownMethodName != "") sendMessageTarget.SendMessage(SendMessageOnDownMethodName);
        OnClick?.Invoke();
        if (sendMessageTarget != null && SendMessageOnClickMethodName != "") sendMessageTarget.SendMessage(SendMessageOnClickMethodName);
    }
}
