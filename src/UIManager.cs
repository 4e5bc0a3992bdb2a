/*
 * Turns game events into what is on screen by switching prebuilt objects on and off and firing
 * animator triggers. Duel and feedback cues are found by casting a ScreenSide or Feedback value to
 * a list index, so the order of each list must follow its enum. Each frame it polls the server
 * dropdown's flag to reopen sign-in. A successful login stores the parsed auth code and the
 * signed-in flag in Save.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using Ninja;

/// <summary>
/// The game's screen: start menu, stimulus sprites, duel cues, feedback cues, hints, the boss
/// health slider, the high score table and the sign-in answer. Cues are objects shown and hidden.
/// </summary>
public class UIManager : MonoBehaviour
{
	/// <summary>
	/// Left is 0 and Right is 1; these values index the high, low and memory duel cue lists.
	/// </summary>
	public enum ScreenSide { Left, Right }
	/// <summary>
	/// The order here is the order of feedbackCues, because ShowCue casts the value to an index;
	/// DontAttack, for example, reads the fourth entry.
	/// </summary>
	public enum Feedback { TooSoon, TooLate, WrongAttack, DontAttack }

	/// <summary>
	/// Static, so there is one value for all UIManager instances.
	/// </summary>
	public static bool showFPS;

	public GameObject startMenu;
	public GameObject assessmentsLayout;
	public SignInManager signInManager;
	public ServerDropdownManager serverDropdownManager;

	[Header("N-back symbols, indexed by stimulus")]
	public List<Sprite> colours;
	public List<Sprite> icons;
	public List<Sprite> colouredIcons;
	public List<Sprite> numbers;
	public List<Sprite> spacial;

	[Header("Duel cues, indexed by ScreenSide")]
	public List<GameObject> highAttackCues;
	public List<GameObject> lowAttackCues;
	public List<GameObject> memoryCues;

	[Header("Feedback cues, indexed by Feedback")]
	public List<Animator> feedbackCues;

	[Header("Hints")]
	public Animator attackBothSameDifferent;
	public Animator attackUpBlue;
	public Animator attackDownPurple;
	public int upMisses;
	public int downMisses;

	public Slider bossHealthSlider;

	[Header("High scores")]
	public GameObject highScoreGroup;
	public List<TextMeshProUGUI> highScoreTexts;
	public List<Animator> highScoreAnimators;

	void Update()
	{
		// A server change signs the player out and asks for the sign-in panel again.
		if (serverDropdownManager != null && serverDropdownManager.openSignInMenu)
		{
			// The flag is cleared before the panel is rebuilt, so one request is handled once and
			// not again every frame.
			serverDropdownManager.openSignInMenu = false;
			signInManager.InitSignInPanel();
		}
	}

	/// <summary>
	/// The frame rate toggle's handler; FramesPerSecondToggleManager sets the toggle from it.
	/// </summary>
	public void ClickedFPSToggle(bool show)
	{
		showFPS = show;
	}

	public List<Sprite> GetNBackIcons(NBackProtocolConfig.SymbolTypes symbolType)
	{
		switch (symbolType)
		{
			case NBackProtocolConfig.SymbolTypes.Colours: return colours;
			case NBackProtocolConfig.SymbolTypes.Icons: return icons;
			case NBackProtocolConfig.SymbolTypes.ColouredIcons: return colouredIcons;
			case NBackProtocolConfig.SymbolTypes.Numbers: return numbers;
			case NBackProtocolConfig.SymbolTypes.Spacial: return spacial;
			default:
				Debug.LogErrorFormat("No n-back icons for {0}!\n", symbolType);
				// Falls back to the colours list so the caller still gets sprites; the error log
				// names the symbol type that matched no case.
				return colours;
		}
	}

	public void FlashHint(Animator hint)
	{
		// With hints off, nothing is hidden either, so a hint that is already showing stays on
		// screen.
		if (!Game.Instance.allowHints) return;

		// All three hints are hidden first, so a new hint replaces any of them that is showing.
		HideHint();
		hint.gameObject.SetActive(true);
		hint.SetTrigger("flash");
	}

	public void HideHint()
	{
		attackBothSameDifferent.gameObject.SetActive(false);
		attackUpBlue.gameObject.SetActive(false);
		attackDownPurple.gameObject.SetActive(false);
	}

	public void HideStimulusCues()
	{
		foreach (var cue in highAttackCues) cue.SetActive(false);
		foreach (var cue in lowAttackCues) cue.SetActive(false);
		foreach (var cue in memoryCues) cue.SetActive(false);
	}

	public void ShowMemoryDuelCues(bool show, ScreenSide side)
	{
		memoryCues[(int)side].SetActive(show);
	}

	public void ShowTwitchDuelCue(Actor.AttackType attackType, ScreenSide side)
	{
		// Every cue is cleared first, memory cues included, so only the new attack's cue remains.
		// An attack type other than High or Low leaves all cues hidden.
		HideStimulusCues();
		if (attackType == Actor.AttackType.High) highAttackCues[(int)side].SetActive(true);
		if (attackType == Actor.AttackType.Low) lowAttackCues[(int)side].SetActive(true);
	}

	public void ShowCue(Feedback feedback)
	{
		HideFeedbackCues();
		Animator cue = feedbackCues[(int)feedback];
		cue.gameObject.SetActive(true);
		Pulse(cue);
	}

	public void HideFeedbackCues()
	{
		foreach (var cue in feedbackCues) cue.gameObject.SetActive(false);
	}

	public void ShowHighScores()
	{
		List<int> scores = Save.highScores;
		for (int i = 0; i < highScoreTexts.Count; i++)
		{
			// Rows past the saved scores are blanked. With 5 rows and 3 scores, rows 4 and 5 are
			// empty and row 1 reads "1. " followed by the best score. Scores past the last row are
			// not shown.
			highScoreTexts[i].text = i < scores.Count ? (i + 1) + ". " + scores[i] : string.Empty;
		}
		highScoreGroup.SetActive(true);
	}

	public void Pulse(Animator animator)
	{
		// Each animator passed here needs a "pulse1" trigger parameter.
		animator.SetTrigger("pulse1");
	}

	/// <summary>
	/// The answer to WebTools.LoginServer: keeps the sign-in and its auth code, or shows why it
	/// failed.
	/// </summary>
	public void HandleLoginResponse(UnityWebRequest request)
	{
		int authCode;
		// Success needs both a 200 and a body that parses as an int. A 200 with any other text
		// counts as a failure, and that text is shown.
		if (request.responseCode == 200 && int.TryParse(request.downloadHandler.text, out authCode))
		{
			Save.signedIn = true;
			Save.authCode = authCode;
			signInManager.InitSignInPanel();
			signInManager.signInError.text = string.Empty;
			return;
		}

		// A response code of 0 means no answer arrived; WebTools.LogError reads it the same way.
		signInManager.signInError.text = request.responseCode == 0 ? "Cannot reach the server" : "Sign in failed: " + request.downloadHandler.text;
		Pulse(signInManager.signInErrorAnimator);
	}
}
