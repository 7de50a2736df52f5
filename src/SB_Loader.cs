/*
 * Shows a loading message in a child text object. The message is either a configured copy string
 * or one the caller passes in. SetText writes to a child "loadingtxt" SB_TextField if there is
 * one, or else to a child "text" UI Text. AnimatedWait and AnimatedPercentWait build their
 * messages and pass them through SetText. Update keeps re-applying the stored message to whichever
 * SB_TextField was found last.
 */
using UnityEngine;
using ValnoNor.Utils;
using UnityEngine.UI;

/// <summary>
/// 
/// Loader - shows the loading text
/// 
/// </summary>
public class SB_Loader:MonoBehaviour
{
    private SB_TextField _text;
    private string _msg;
	// Use this for initialization
	void Start ()
    {
        SetText();
	}
    void OnEnable()
    {
        SetText();
    }
    public void SetText(string msg = "")
    {
        // An empty msg, which is also the default, means the configured "wait" text is loaded
        // instead.
        if (msg == string.Empty)
        {
            _msg = SB_Utils.GetNodeValueFromConfigXML("config/copy/loading/text","wait","id");
        }
        else
        {
            _msg = msg;
        }
        if (transform.Find("loadingtxt") && transform.Find("loadingtxt").GetComponent<SB_TextField>() != null)
        {
            _text = transform.Find("loadingtxt").GetComponent<SB_TextField>();
            _text.text = _msg;
        }
        else if(transform.Find("text") && transform.Find("text").GetComponent<Text>() != null)
        {
            transform.Find("text").GetComponent<Text>().text = _msg;
        }
    }
    public void AnimatedWait(int num)
    {
        string message = SB_Utils.GetNodeValueFromConfigXML("config/copy/loading/text","wait_nodots","id");
        // Cycles through four states. For example, num 6 gives 6 % 4 = 2, so the message gets two
        // dots then two spaces and always grows by four characters. A negative num gets four
        // spaces.
        num %= 4;
        for(int i = 0; i < 4;i += 1)
        {
            if(i < num)
            {
                message += ".";
            }
            else
            {
                message += " ";
            }
        }
        SetText(message);
    }
    public void AnimatedPercentWait(float progress)
    {
        // The cast truncates, so progress 0.999 shows 99%.
        int percent = (int)(progress * 100f);
        SetText(SB_Utils.GetNodeValueFromConfigXML("config/copy/loading/text","loaded","id") + " " + percent + "%");
    }
	// Update is called once per frame
	void Update ()
    {
        if(_text != null)
        {
            _text.text = _msg;
        }
	    
	}

    protected void OnDestroy()
    {
        _text = null;
    }
}
