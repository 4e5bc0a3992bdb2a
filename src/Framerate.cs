/*
 * Measures frame rate over spans of unscaled time. Update counts frames, and once more than
 * spanCheckDuration seconds have passed it closes a span, storing that span's frame count and real
 * length so fps is frames divided by seconds. The result is written to the TextMeshPro object when
 * one is assigned; otherwise OnGUI draws it in the lower-right corner. The static Instance always
 * points to the last component started.
 */
using UnityEngine;
using TMPro;

public class Framerate : MonoBehaviour
{
    public static Framerate Instance { get; set; }

    public TextMeshProUGUI textObject;

    private float spanBegin;
    private float spanEnd;
    public float spanCheckDuration = 0.5f;
    private float actualSpanDuration;

    private int frameCount;
    private int framesCounted;

    public float fps {
        get { return (float)framesCounted / actualSpanDuration; }
    }

    public float fpsInstant {
        // Reciprocal of the last frame's unscaled delta, so a 0.02 s frame gives 50.
        get { return 1/Time.unscaledDeltaTime; }
    }

    // Use this for initialization
    void Start()
    {
        // Starts the first span at Start time, so the first reading covers only frames counted
        // after this point.
        spanEnd = Time.unscaledTime;

        if (Instance == null)
        {
                    Instance = this;
        }
        else
        {
            Debug.LogError("Duplicate Framerate.cs object started! Why?\nold: " + Instance.name + "\nnew: " + this.name);
            Instance = this;
        }
    }

    void OnGUI()
    {
        if (textObject != null)
        {
            // With a text object assigned, Update writes the value there instead, so nothing is
            // drawn here.
            return;
        }

        GUIStyle guiStyle = new GUIStyle();  // Create a style for us to use.

        guiStyle.alignment = TextAnchor.LowerRight;     // Adjust the alignment.
        guiStyle.normal.textColor = Color.white;      // Adjust the text color.
        guiStyle.fontSize = 40;                       // Adjust the font size.


        // Make the GUI.
        GUI.Label(new Rect(0.0f,0.0f,Screen.width,Screen.height), string.Format("FPS: {0:0.0}", this.fps), guiStyle);
    }

    void NewSpan()
    {
        spanBegin = spanEnd;
        spanEnd = Time.unscaledTime;
        // Uses the measured length rather than spanCheckDuration, because the span closes on the
        // first frame past the limit: 31 frames over 0.52 s gives about 59.6 fps.
        actualSpanDuration = spanEnd - spanBegin;

        framesCounted = frameCount;

        frameCount = 0;
    }

    void Update()
    {
        frameCount++;

        if (Time.unscaledTime > (spanEnd + spanCheckDuration))
        {
            this.NewSpan();
            if (textObject != null)
            {
                textObject.text = string.Format("{0:0}", fps);
            }
        }
    }

}
