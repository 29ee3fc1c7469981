/*
 * Drives the main menu, where three options each own a CanvasGroup context that fades in when the
 * option is chosen. SetMenuOption fades the old context out and the new one in through RestartFade
 * and C_FadeMenuOption. The background group fades only when moving to or from NormalMode.
 * Choosing ArcadeMode for the first time, or paging, asks StatisticManager for a five-rank
 * leaderboard page and hands the results to UpdateLeaderBoard or ClearLeaderBoard.
 * StartGameSequence fades the current option out by the end of the intro clip's current loop, then
 * fades the whole menu and triggers the intro animation. OnCutSceneFinished hands control to
 * PlayerManager and destroys the menu objects.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class MenuHandler : MonoBehaviour
{
    public enum MenuOption
    {
        NormalMode,
        ArcadeMode,
        Controls,
        Count
    }
    [HideInInspector]
    public MenuOption CurrentMenuOption = MenuOption.NormalMode;
    public Color MenuOptionColor = Color.yellow;
    public Color MenuOptionColorActive = Color.white;
    public Animator IntroAnimator;
    public SpriteRenderer OthSpriteRenderer;
    public SpriteRenderer PloSpriteRenderer;
    public SpriteRenderer OthSpiritSpriteRenderer;
    public SpriteRenderer RendererLogo;
    public Canvas _Canvas;
    public CanvasGroup MenuContextNormal;
    public CanvasGroup MenuContextLeaderboard;
    public CanvasGroup MenuContextControls;
    public CanvasGroup MenuBGBase;
    public CanvasGroup MenuBGContext;

    public float MenuContextNormalMaxOpacity;
    public float MenuContextLeaderboardMaxOpacity;
    public float MenuContextControlsMaxOpacity;
    public float MenuBGBaseMaxOpacity;
    public float MenuBGContextMaxOpacity;

    public List<TextMeshPro> MenuContextNormalTexts;
    public List<TextMeshPro> MenuContextLeaderboardTexts;
    public List<TextMeshPro> MenuContectControlsTexts;

    public List<LeaderboardEntryComponent> LeaderboardEntryComponents;

    public GameObject MenuGameObjectConfirm;
    public TextMeshPro MenuTextConfirm; 
    public TextMeshPro MenuOptionNormalMode;
    public TextMeshPro MenuOptionArcadeMode;
    public TextMeshPro MenuOptionControls;
    public TMP_InputField MenuUserName;
    [HideInInspector]
    public bool _StartGameViaConfirmButton = false;
    /// <summary>
    /// True until the first switch to ArcadeMode fetches a page. Paging fetches again every time
    /// without looking at this flag.
    /// </summary>
    private bool m_NeedsLeaderboardUpdate = true;

    /// <summary>
    /// Zero-based, inclusive rank range of the shown page. Start 0 and end 4 cover five ranks,
    /// which are displayed as 1 to 5.
    /// </summary>
    private int LeaderBoardStartRank = 0;
    private const int LEADERBOARD_PAGE_SIZE = 5;
    private const int LEADERBOARD_MAX_SIZE = 25;
    private int LeaderBoardEndRank = 4;
    /// <summary>
    /// Holds the last fade that RestartFade started for each option. Fades started from Awake or
    /// StartGameSequence are not recorded here.
    /// </summary>
    private Dictionary<MenuOption, Coroutine> m_RunningFades = new Dictionary<MenuOption, Coroutine>();
    /// <summary>
    /// With playAnimation false, each coroutine reaches no yield, so it finishes inside
    /// StartCoroutine and sets the final state at once. Order matters because each call sets the
    /// confirm button from its own option. Leaving ArcadeMode last keeps the confirm button active,
    /// while Controls last would hide it.
    /// </summary>
    private void Awake()
    {
        // Points the canvas at the main camera for screen-space rendering.
        _Canvas.worldCamera = Camera.main;
        StartCoroutine(C_FadeMenuOption(MenuOption.NormalMode, FadeMode.In, true, false));
        StartCoroutine(C_FadeMenuOption(MenuOption.Controls, FadeMode.Out, true, false));
        StartCoroutine(C_FadeMenuOption(MenuOption.ArcadeMode, FadeMode.Out, true, false));
    }

    private System.Collections.IEnumerator Start()
    {
        // The menu scene loads before GameCore makes the statistic manager.
        yield return new WaitUntil(() => StatisticManager.Get() != null);
        MenuUserName.text = StatisticManager.Get().GetUserName();
    }

    /// <summary>
    /// Integer overload for UI events. The cast maps 0 to NormalMode, 1 to ArcadeMode and 2 to
    /// Controls.
    /// </summary>
    public void SetMenuOption(int optionID)
    {
        SetMenuOption((MenuOption)optionID);
    }

    public void SetMenuOption(MenuOption option, bool playAnimation = true)
    {
        var previousMenuOption = CurrentMenuOption;
        CurrentMenuOption = option;

        // Picking the option that is already current starts no fade.
        if(previousMenuOption == option)
        {
            return;
        }

        // True only when exactly one side is NormalMode. For example, NormalMode to ArcadeMode
        // gives true == false, so the background fades. ArcadeMode to Controls gives false ==
        // false, so the shared context background stays as it is.
        var fadeBG = !((previousMenuOption == MenuOption.NormalMode) == (option == MenuOption.NormalMode));

        // The fade-out is started first. Each fade sets the confirm button's visibility before its
        // first yield, so the value from the fade-in, which runs second, is the one that stays.
        RestartFade(previousMenuOption, FadeMode.Out, fadeBG, playAnimation);
        RestartFade(option, FadeMode.In, fadeBG, playAnimation);
        
        if(CurrentMenuOption == MenuOption.ArcadeMode && m_NeedsLeaderboardUpdate)
        {
            StartCoroutine(StatisticManager.Get().TryGetLeaderboardData(LeaderBoardStartRank, LeaderBoardEndRank, UpdateLeaderBoard, ClearLeaderBoard));
            m_NeedsLeaderboardUpdate = false;
        }
    }
    /// <summary>
    /// An empty field is refilled with the stored name. Any other text is stored as it is,
    /// including text made only of spaces.
    /// </summary>
    public void SubmitUserName()
    {
        var userName = MenuUserName.text;

        if (userName == "")
        {
            MenuUserName.text = StatisticManager.Get().GetUserName();
        }
        else
        {
            StatisticManager.Get().SetUserName(userName);
        }
    }

    /// <summary>
    /// Fills rows 0 to 4 with "/" placeholders and 1-based ranks, so LeaderboardEntryComponents
    /// needs at least five entries. For example, at start rank 5 the rows show ranks 6 to 10.
    /// </summary>
    private void ClearLeaderBoard()
    {
        SetLeaderBoardEntry(0, new StatisticManager.LeaderBoardData((LeaderBoardStartRank + 1).ToString(), "/", "/", "/"));
        SetLeaderBoardEntry(1, new StatisticManager.LeaderBoardData((LeaderBoardStartRank + 2).ToString(), "/", "/", "/"));
        SetLeaderBoardEntry(2, new StatisticManager.LeaderBoardData((LeaderBoardStartRank + 3).ToString(), "/", "/", "/"));
        SetLeaderBoardEntry(3, new StatisticManager.LeaderBoardData((LeaderBoardStartRank + 4).ToString(), "/", "/", "/"));
        SetLeaderBoardEntry(4, new StatisticManager.LeaderBoardData((LeaderBoardStartRank + 5).ToString(), "/", "/", "/"));
    }

    /// <summary>
    /// A null list clears the board. Each row past the end of the data gets a placeholder with its
    /// rank. For example, three results on the page starting at 5 leave rows 3 and 4 showing ranks
    /// 9 and 10. Results beyond the number of row components are ignored.
    /// </summary>
    private void UpdateLeaderBoard(List<StatisticManager.LeaderBoardData> leaderBoardData)
    {
        if (leaderBoardData == null)
        {
            ClearLeaderBoard();
            return;
        }

        for (int i = 0; i < LeaderboardEntryComponents.Count; ++i)
        {
            if (leaderBoardData.Count <= i)
            {
                SetLeaderBoardEntry(i, new StatisticManager.LeaderBoardData((LeaderBoardStartRank + i + 1).ToString(), "/", "/", "/"));
                continue;
            }

            SetLeaderBoardEntry(i, leaderBoardData[i]);
        }
    }

    void SetLeaderBoardEntry(int index, StatisticManager.LeaderBoardData entry)
    {
        LeaderboardEntryComponents[index].SetData(entry);
    }

    private enum FadeMode
    {
        In,
        Out
    }

    /// <summary>
    /// A fade still running for the option is stopped first, so an older fade-out cannot hide the
    /// context after a newer fade-in has shown it.
    /// </summary>
    private void RestartFade(MenuOption option, FadeMode fadeMode, bool fadeBG, bool playAnimation)
    {
        if (m_RunningFades.TryGetValue(option, out var runningFade) && runningFade != null)
        {
            StopCoroutine(runningFade);
        }
        m_RunningFades[option] = StartCoroutine(C_FadeMenuOption(option, fadeMode, fadeBG, playAnimation));
    }

    /// <summary>
    /// Runs the fade for one option: it shows the context first when fading in, animates over
    /// fadeTime if asked, then sets the exact end values. The confirm button is shown for every
    /// option except Controls, whether fading in or out.
    /// </summary>
    private System.Collections.IEnumerator C_FadeMenuOption(MenuOption option, FadeMode fadeMode, bool fadeBG, bool playAnimation, float fadeTime = 0.25f)
    {
        MenuGameObjectConfirm.SetActive(!(option == MenuOption.Controls));
        MenuTextConfirm.enabled = !(option == MenuOption.Controls);

        if (fadeMode == FadeMode.In)
        {
            switch (option)
            {
                case MenuOption.NormalMode:
                    // The context is activated before any alpha change, so a fade-in is visible
                    // from its first frame.
                    MenuContextNormal.gameObject.SetActive(true);
                    break;
                case MenuOption.ArcadeMode:
                    MenuContextLeaderboard.gameObject.SetActive(true);
                    break;
                case MenuOption.Controls:
                    MenuContextControls.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        if (playAnimation)
        {
            float time = 0f;
            // Time accumulates frame by frame. With fadeTime 0.25, a frame at 0.1 s gives t = 0.4,
            // which means lerp 0.4 when fading in and 0.6 when fading out.
            while (time < fadeTime)
            {
                time += Time.deltaTime;
                var t = time / fadeTime;
                var lerp = fadeMode == FadeMode.In ? t : 1 - t;
                switch (option)
                {
                    case MenuOption.NormalMode:
                        MenuContextNormal.alpha = lerp * MenuContextNormalMaxOpacity;
                        MenuOptionNormalMode.color = Color.Lerp(MenuOptionColor, MenuOptionColorActive, lerp);
                        foreach (var text in MenuContextNormalTexts)
                        {
                            // Text alpha takes lerp directly rather than being scaled by the
                            // context's max opacity.
                            text.color = text.color.WithAlpha(lerp);
                        }
                        if (fadeBG)
                        {
                            MenuBGBase.alpha = lerp * MenuBGBaseMaxOpacity;
                        }
                        break;
                    case MenuOption.ArcadeMode:
                        MenuContextLeaderboard.alpha = lerp * MenuContextLeaderboardMaxOpacity;
                        MenuOptionArcadeMode.color = Color.Lerp(MenuOptionColor, MenuOptionColorActive, lerp);
                        foreach (var text in MenuContextLeaderboardTexts)
                        {
                            text.color = text.color.WithAlpha(lerp);
                        }
                        foreach (var entry in LeaderboardEntryComponents)
                        {
                            entry.SetOpacity(lerp);
                        }
                        if (fadeBG)
                        {
                            MenuBGContext.alpha = lerp * MenuBGContextMaxOpacity;
                        }
                        break;
                    case MenuOption.Controls:
                        MenuContextControls.alpha = lerp * MenuContextControlsMaxOpacity;
                        MenuOptionControls.color = Color.Lerp(MenuOptionColor, MenuOptionColorActive, lerp);
                        foreach (var text in MenuContectControlsTexts)
                        {
                            text.color = text.color.WithAlpha(lerp);
                        }
                        if (fadeBG)
                        {
                            MenuBGContext.alpha = lerp * MenuBGContextMaxOpacity;
                        }
                        break;
                    default:
                        break;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        // This end block also runs when there is no animation, and that is the only path Awake
        // uses. It snaps alpha to exactly 1 or 0 at the end.
        var alpha = fadeMode == FadeMode.In ? 1f : 0f;
        switch (option)
        {
            case MenuOption.NormalMode:
                MenuContextNormal.alpha = alpha * MenuContextNormalMaxOpacity;
                MenuOptionNormalMode.color = Color.Lerp(MenuOptionColor, MenuOptionColorActive, alpha);
                // Deactivated only after its alpha reaches zero, so the context does not vanish
                // mid-fade.
                if (fadeMode == FadeMode.Out)
                {
                    MenuContextNormal.gameObject.SetActive(false);
                }
                if (fadeBG)
                {
                    MenuBGBase.alpha = alpha * MenuBGBaseMaxOpacity;
                }
                break;
            case MenuOption.ArcadeMode:
                MenuContextLeaderboard.alpha = alpha * MenuContextLeaderboardMaxOpacity;
                MenuOptionArcadeMode.color = Color.Lerp(MenuOptionColor, MenuOptionColorActive, alpha);
                foreach (var text in MenuContextLeaderboardTexts)
                {
                    text.color = text.color.WithAlpha(alpha);
                }
                if (fadeMode == FadeMode.Out)
                {
                    MenuContextLeaderboard.gameObject.SetActive(false);
                }
                if (fadeBG)
                {
                    MenuBGContext.alpha = alpha * MenuBGContextMaxOpacity;
                }
                break;
            case MenuOption.Controls:
                MenuContextControls.alpha = alpha * MenuContextControlsMaxOpacity;
                MenuOptionControls.color = Color.Lerp(MenuOptionColor, MenuOptionColorActive, alpha);
                foreach (var text in MenuContectControlsTexts)
                {
                    text.color = text.color.WithAlpha(alpha);
                }
                if (fadeMode == FadeMode.Out)
                {
                    MenuContextControls.gameObject.SetActive(false);
                }
                if (fadeBG)
                {
                    MenuBGContext.alpha = alpha * MenuBGContextMaxOpacity;
                }
                break;
            default:
                break;
        }
    }

    public void StartGameViaConfirmButton()
    {
        _StartGameViaConfirmButton = true;
    }

    public void StartGameSequence()
    {
        // Reads clip length and loop position on animator layer 0. The % 1 keeps only the fraction
        // of the current loop.
        float clipLength = IntroAnimator.GetCurrentAnimatorStateInfo(0).length;
        float clipTimeN = IntroAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1;
        // Time left in the current loop. For example, length 2 s at normalizedTime 3.25 gives
        // fraction 0.25 and 2 - 0.5 = 1.5 s.
        float fadeTime = clipLength - (clipLength * clipTimeN);
        
        Debug.Log("ClipLength " + clipLength + ", ClipTimeN " + clipTimeN + " fadeTime " + fadeTime);
        StartCoroutine(C_FadeMenuOption(CurrentMenuOption, FadeMode.Out, true, true, fadeTime));
        // The whole-menu fade gets one second more than the option fade, then C_StartGameCutscene
        // clamps it to the range 0.2 to 3 s.
        StartCoroutine(C_StartGameCutscene(1 + fadeTime));
    }

    /// <summary>
    /// Fades every menu element toward zero, then disables them and fires "startAnimation" on the
    /// intro animator. For example, a requested 2.5 s stays 2.5 s, while 4 s becomes 3 s.
    /// </summary>
    private System.Collections.IEnumerator C_StartGameCutscene(float fadeTime)
    {
        float elapsedTime = 0f;

        fadeTime = Mathf.Clamp(fadeTime, 0.2f, 3f);

        while (elapsedTime < fadeTime)
        {
            // Steps by fixedDeltaTime because each iteration waits for one fixed update, so
            // elapsed time tracks physics steps.
            elapsedTime += Time.fixedDeltaTime;
            float a = elapsedTime / fadeTime;
            SetMenuAlpha(1 - a);
            yield return new WaitForFixedUpdate();
        }

        SetMenuAlpha(0);
        SetMenuEnabled(false);
        IntroAnimator.SetTrigger("startAnimation");
    }

    private void SetMenuAlpha(float alpha)
    {
        // The logo is set to plain white at this alpha, replacing any tint. The other texts keep
        // their RGB and change only alpha.
        RendererLogo.color = Color.white.WithAlpha(alpha);
        MenuTextConfirm.color = MenuTextConfirm.color.WithAlpha(alpha);
        MenuOptionNormalMode.color = MenuOptionNormalMode.color.WithAlpha(alpha);
        MenuOptionArcadeMode.color = MenuOptionArcadeMode.color.WithAlpha(alpha);
        MenuOptionControls.color = MenuOptionControls.color.WithAlpha(alpha);
        MenuContextNormal.alpha = alpha * MenuContextNormalMaxOpacity;
        MenuContextLeaderboard.alpha = alpha * MenuContextLeaderboardMaxOpacity;
        MenuContextControls.alpha = alpha * MenuContextControlsMaxOpacity;
    }

    /// <summary>
    /// Toggles the logo, the confirm button and the option texts only. The context groups stay as
    /// they are.
    /// </summary>
    private void SetMenuEnabled(bool enabled)
    {
        RendererLogo.enabled = enabled;
        MenuTextConfirm.enabled = enabled;
        MenuGameObjectConfirm.SetActive(enabled);
        MenuOptionNormalMode.enabled = enabled;
        MenuOptionArcadeMode.enabled = enabled;
        MenuOptionControls.enabled = enabled;
    }

    /// <summary>
    /// After this runs, these fields point at destroyed objects, so SetMenuAlpha and SetMenuEnabled
    /// must not be called again.
    /// </summary>
    private void DeleteMenuElements()
    {
        Destroy(RendererLogo.gameObject);
        Destroy(OthSpriteRenderer.gameObject);
        Destroy(PloSpriteRenderer.gameObject);
        Destroy(OthSpiritSpriteRenderer.gameObject);
        Destroy(MenuGameObjectConfirm.gameObject);
        Destroy(MenuOptionNormalMode.gameObject);
        Destroy(MenuOptionArcadeMode.gameObject);
        Destroy(MenuOptionControls.gameObject);
    }

    public void OnCutSceneFinished()
    {
        // PlayerManager is notified before the menu objects are destroyed.
        PlayerManager.Get().OnIntroCutsceneFinished();
        DeleteMenuElements();
    }

    public void RandomizeIdle()
    {
        // Random.value lies in [0, 1], so RoundToInt yields 0 or 1, with about equal chance for
        // each.
        int index = Mathf.RoundToInt(UnityEngine.Random.value);
        IntroAnimator.SetInteger("idleIndex", index);
    }

    /// <summary>
    /// Steps forward one page of five. Going from ranks 20–24 gives 25–29, and since 29 ≥ 25 it
    /// wraps to 0–4, so the pages start at 0, 5, 10, 15 and 20.
    /// </summary>
    public void IncrementLeaderboardPage()
    {
        LeaderBoardStartRank += LEADERBOARD_PAGE_SIZE;
        LeaderBoardEndRank += LEADERBOARD_PAGE_SIZE;
        
        if(LeaderBoardEndRank >= LEADERBOARD_MAX_SIZE)
        {
            LeaderBoardStartRank = 0;
            LeaderBoardEndRank = 4;
        }
        StartCoroutine(StatisticManager.Get().TryGetLeaderboardData(LeaderBoardStartRank, LeaderBoardEndRank, UpdateLeaderBoard, ClearLeaderBoard));
    }

    /// <summary>
    /// Steps back one page. From 0–4 the start becomes -5, which wraps to the last page, 20–24, the
    /// last five of the 25 ranks.
    /// </summary>
    public void DecrementLeaderboardPage()
    {
        LeaderBoardStartRank -= LEADERBOARD_PAGE_SIZE;
        LeaderBoardEndRank -= LEADERBOARD_PAGE_SIZE;

        if(LeaderBoardStartRank < 0)
        {
            LeaderBoardStartRank = 20;
            LeaderBoardEndRank = 24;
        }
        StartCoroutine(StatisticManager.Get().TryGetLeaderboardData(LeaderBoardStartRank, LeaderBoardEndRank, UpdateLeaderBoard, ClearLeaderBoard));
    }
}
