/*
 * Shows a localized string on the TextMesh of the same object. Start looks up mTextID through the
 * language manager, Set swaps in the language's font on its first call, and the Color property
 * keeps mTextColor and the mesh color in step.
 */
using UnityEngine;

public class Text : Actor
{
    public string mTextID;
    public Color mTextColor = Color.black;

    TextMesh mTextMesh;
    bool mFontChanged = false;

    public Text()
    {
    }

    public override void Awake()
    {
        mTextMesh = GetComponent<TextMesh>();

        //Check the update sets the color to the mesh
        Color = mTextColor;
    }

    public override void Start()
    {
        base.Start();

        SetID(mTextID);
    }

    protected override void OnFirstUpdate()
    {
        base.OnFirstUpdate();
    }

    public Color Color
    {
        get
        {
            return mTextColor;
        }
        set
        {
            mTextMesh.color = value;
            mTextColor = value;
        }
    }

    public void Set(string _text)
    {
        // Set may run before Awake has cached the mesh, so it is fetched here if needed.
        if (mTextMesh == null)
        {
            mTextMesh = GetComponent<TextMesh>();
        }

		// The font and the renderer's material are replaced only once per object. The renderer
		// draws with the font's material.
		if (!mFontChanged) {
			mTextMesh.font = Core.Instance().LanguageManager.GetFont();
			renderer.material = mTextMesh.font.material;
			mFontChanged = true;
		}

        mTextMesh.text = _text;
    }

    public void SetID(string _textID)
    {
        // An empty ID, or no Core yet, leaves the text as it is.
        if (_textID == string.Empty || Core.Instance() == null)
        {
            return;
        }

        Set(Core.Instance().LanguageManager.GetString(_textID));
    }
}
