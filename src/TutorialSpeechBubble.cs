/*
 * Animates a tutorial bubble whose label keeps switching to a random character from the symbols
 * string. A label change plays tween group 1, a scale-out, while group 0 plays each time the
 * bubble is enabled. The label is hidden while any tween on the object is running, and the symbol
 * timer only counts down when none is. With juggle on, the Sprite child flips horizontally shortly
 * after each scale-out, and while it is flipped the symbols come from the digits 1 to 9 instead.
 */
using UnityEngine;

public class TutorialSpeechBubble : MonoBehaviour
{
    /// <summary>
    /// Characters to draw from; a single character, "&lt;3" or "=)" is shown whole and never
    /// changes.
    /// </summary>
    private string mSymbols;
    /// <summary>
    /// Seconds left until the next symbol pick; it is reset to 1 to 1.25 on set or Start and 0.5 to
    /// 1.25 after each pick.
    /// </summary>
    private double mAnimationTimer;
    /// <summary>
    /// Countdown started at 0.25 by ScaleOutAndIn; any value of 0 or below means idle, and -1 marks
    /// it as finished.
    /// </summary>
    private double mScaleOutAnimationTimer;
    private UILabel mLabel;
    private UISprite mSprite;

    public string symbols
    {
        get { return this.mSymbols; }
        // Before Start runs, mLabel is null, so only the string and timer are stored, and Start
        // picks the first symbol later.
        set
        {
            this.mSymbols = value;

            if (this.mLabel != null)
            {
                mLabel.text = this.RandomSymbol();
                this.ScaleOutAndIn();
            }

            this.mAnimationTimer = UnityEngine.Random.Range(1f, 1.25f);
        }
    }

    public bool juggle { get; set; }

    /// <summary>
    /// Returns the first UITweener on this object with the given group, or null if none has it.
    /// </summary>
    private UITweener TweenWithGroup(int group)
    {
        UITweener[] tweens = GetComponents<UITweener>();

        for (int i = 0; i < tweens.Length; i++)
        {
            if (tweens[i].tweenGroup == group)
            {
                return tweens[i];
            }
        }

        return null;
    }

    /// <summary>
    /// True if any tween component here is enabled; the tweens sit on this GameObject, so
    /// activeSelf is this object's own flag.
    /// </summary>
    private bool AnyTweensActive()
    {
        UITweener[] tweens = GetComponents<UITweener>();

        for (int i = 0; i < tweens.Length; i++)
        {
            if (tweens[i].gameObject.activeSelf && tweens[i].enabled)
            {
                return true;
            }
        }

        return false;
    }

    private void Start()
    {
        // Needs child objects named "Label" and "Sprite", with a UILabel and a UISprite on them.
        this.mLabel = this.transform.FindChild("Label").GetComponent<UILabel>();
        this.mSprite = this.transform.FindChild("Sprite").GetComponent<UISprite>();

        mLabel.text = this.RandomSymbol();
        this.mAnimationTimer = UnityEngine.Random.Range(1f, 1.25f);
    }

    private void OnEnable()
    {
        // Unity calls OnEnable before Start on first activation, so this touches only tweens: it
        // turns all of them off, then replays group 0 from its start.
        UITweener[] tweens = GetComponents<UITweener>();

        for (int i = 0; i < tweens.Length; i++)
        {
            tweens[i].enabled = false;
        }

        UITweener tween = this.TweenWithGroup(0);

        if (tween != null)
        {
            tween.ResetToBeginning();
            tween.PlayForward();
        }
    }

    private void HandleJuggle()
    {
        if (this.mScaleOutAnimationTimer > 0)
        {
            this.mScaleOutAnimationTimer -= Time.deltaTime;

            // Setting -1 makes the flip below happen once per scale-out, 0.25 s after it began,
            // rather than every frame after the countdown ends.
            if (this.mScaleOutAnimationTimer <= 0)
            {
                this.mScaleOutAnimationTimer = -1;

                if (this.juggle == true)
                {
                    Transform sprite = this.transform.FindChild("Sprite");
                    sprite.localScale = new Vector3(sprite.localScale.x * -1f, sprite.localScale.y, sprite.localScale.z);
                }
            }
        }
    }

    private void Update()
    {
        this.HandleJuggle();

        // While any tween runs, the label is hidden and the symbol timer is paused.
        if (this.AnyTweensActive() == false)
        {
            this.mLabel.gameObject.SetActive(true);
            this.mAnimationTimer -= Time.deltaTime;

            if (this.mAnimationTimer < 0)
            {
                string previousIcon = this.mLabel.text;
                this.mLabel.text = this.RandomSymbol();
                // No scale-out when the same symbol comes back, which is always the case for fixed
                // symbols such as "<3".
                bool scaleOut = previousIcon.Equals(this.mLabel.text) == false;
                this.mAnimationTimer = UnityEngine.Random.Range(0.5f, 1.25f);

                if (scaleOut == true)
                {
                    this.ScaleOutAndIn();
                }
            }
        }
        else
        {
            this.mLabel.gameObject.SetActive(false);
        }
    }

    private void ScaleOutAndIn()
    {
        if (this.mLabel == null)
        {
            return;
        }

        // Skipped while another tween is playing, so a new scale-out never restarts one already
        // under way.
        if (this.AnyTweensActive() == true)
        {
            return;
        }

        UITweener tween = this.TweenWithGroup(1);

        if (tween != null)
        {
            tween.ResetToBeginning();
            tween.PlayForward();
            this.mLabel.gameObject.SetActive(false);
            this.mScaleOutAnimationTimer = 0.25f;
        }
    }

    private string RandomSymbol()
    {
        string symbollist = this.mSymbols;

        // The sprite flip happens once per scale-out, so with juggle on the list alternates
        // between mSymbols and the digits.
        if (this.juggle == true)
        {
            if (this.mSprite.transform.localScale.x < 0)
            {
                symbollist = "123456789";
            }
        }


        if (symbollist != null && symbollist.Length > 0)
        {
            if (symbollist.Length == 1)
            {
                return symbollist;
            }
            else if (symbollist.Equals("<3") || symbollist.Equals("=)"))
            {
                return symbollist;
            }
            else
            {
                // Range with int bounds excludes the upper one, giving an index from 0 to Length -
                // 1. The draw repeats until it differs from the label's current text.
                string randomSymbol = symbollist.Substring(UnityEngine.Random.Range(0, symbollist.Length), 1);

                while (randomSymbol.Equals(this.mLabel.text))
                    randomSymbol = symbollist.Substring(UnityEngine.Random.Range(0, symbollist.Length), 1);
                
                return randomSymbol;
            }
        }
        else
        {
            // A null or empty symbol list shows an empty label.
            return string.Empty;
        }
    }
}
