/*
 * Runs a chat panel that slides in and out with DOTween and appends messages to a TextMeshPro log
 * as rich text. Own messages are escaped, right-aligned and broadcast through PhotonManager, while
 * messages from others arrive through onOthersChat left-aligned. While the panel is closed,
 * incoming messages raise an unread counter and play a sound.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using DG.Tweening;


public class ChatComp : MonoBehaviour {

    public TMP_Text mChatArea;
    public TMP_InputField mChatInput;
    public ScrollRect mScorllRect;
    public GameObject mChatRoot;
    public GameObject mChatInTarget;

    public GameObject mChatClosedImage;
    public GameObject mChatOpenedImage;
    public Image mChatIcon;

    /// <summary>
    /// This is the closed-panel x in world space, recorded in Start and used by close as the slide
    /// target.
    /// </summary>
    private float mChatInitX;
    private bool isOpen;

    public PhotonManager mPhotonMgr;
    public string mName;

    public GameObject mTicker;
    private Text mMsgCounterText;
    private int mUnReadMsg;

    public SoundManager mSoundMgr;

    void Start() {
        mChatInitX = mChatRoot.transform.position.x;
        mScorllRect.verticalNormalizedPosition = 1f;
        mMsgCounterText = mTicker.transform.Find("count").GetComponent<Text>();
    }

    /// <summary>
    /// Replaces the whole log instead of appending to it, and scrolls after 0.2 s.
    /// </summary>
    void onChatSubmit(string text) {
        mChatArea.text = text;
        Invoke("scroll", 0.2f);
    }

    void scroll() {
        // In a ScrollRect, a normalized position of 0 is the bottom, so the newest line comes into
        // view.
        mScorllRect.verticalNormalizedPosition = 0f;
        mScorllRect.velocity = new Vector2(0f, 100f);
    }

    public void onChatSubmit() {
        string e = mChatInput.text;
        if (string.IsNullOrEmpty(e) == false) {
            // Only the local copy is escaped; the text broadcast on the next line is the raw
            // input.
            mChatArea.text += "\n<align=right><"+"#85e6f2>"+escapeRichText(e)+"</color></align></align>";
            mPhotonMgr.onBroadcastMyChat(mName,mChatInput.text);
            this.scroll();
            // The field is selected again before it is cleared, so the player can keep typing.
            mChatInput.Select();
            mChatInput.text = string.Empty;
        }
    }

    public void onOthersChat(string chatText) {

        // isOpen becomes true only when the slide-in ends, so messages that arrive during that 0.3
        // s still add to the counter and show the ticker.
        if (isOpen == false) {
            mUnReadMsg++;
            mMsgCounterText.text = mUnReadMsg.ToString();
            mTicker.SetActive(true);
            mTicker.transform.DOPunchScale(new Vector3(1f,1f,1f),0.5f,5,1f);
            if (mSoundMgr != null) { mSoundMgr.playSfx((int)STARTSWITCH.PUSH); }
        }

        // Text from others is appended as it arrives, without escaping.
        mChatArea.text += "\n<align=left>"+chatText+"</align>";       
        this.scroll();
    }

    private static string escapeRichText(string text) {
        if (string.IsNullOrEmpty(text)) {
            return text;
        }
        return text.Replace("<", "<\u200B");
    }

    public void toggleChat() {
        if (isOpen) {
            this.close();
        } else {
            this.open();
        }
    }

    void open() {
        // The counter is reset when opening starts, not when the slide finishes.
        mUnReadMsg = 0;
        mTicker.SetActive(false);

        mChatClosedImage.SetActive(false);
        mChatOpenedImage.SetActive(true);

        mChatRoot.transform.DOMoveX(mChatInTarget.transform.position.x,0.3f).OnComplete(()=> {
            isOpen = true;
        });
    }

    public void close() {
        mChatClosedImage.SetActive(true);
        mChatOpenedImage.SetActive(false);

        mChatRoot.transform.DOMoveX(mChatInitX,0.3f).OnComplete(()=> {
            isOpen = false;
        });
    }
}
