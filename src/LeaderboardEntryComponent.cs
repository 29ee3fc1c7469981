/*
 * Shows one leaderboard row in four text fields that fade together through one shared opacity.
 */
using JALVONEX.Misc;
using TMPro;
using UnityEngine;

public class LeaderboardEntryComponent : MonoBehaviour
{
    public TextMeshPro TextRank;
    public TextMeshPro TextUser;
    public TextMeshPro TextDeaths;
    public TextMeshPro TextTime;

    /// <summary>
    /// Each field of the row data is copied into its text as given.
    /// </summary>
    public void SetData(StatisticManager.LeaderBoardData data)
    {
        TextRank.text = data.Rank;
        TextUser.text = data.User;
        TextDeaths.text = data.Deaths;
        TextTime.text = data.Time;
    }

    /// <summary>
    /// Applies the same opacity to all four texts through WithAlpha.
    /// </summary>
    public void SetOpacity(float opacity)
    {
        TextRank.color = TextRank.color.WithAlpha(opacity);
        TextUser.color = TextUser.color.WithAlpha(opacity);
        TextDeaths.color = TextDeaths.color.WithAlpha(opacity);
        TextTime.color = TextTime.color.WithAlpha(opacity);
    }
}
