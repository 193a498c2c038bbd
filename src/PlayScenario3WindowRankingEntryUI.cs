/*
 * Fills one pooled rankings row with a rank, one or two player names and a score string. The
 * parsed score is shown by scoreMode: 0 as a short game time; 1 and 2 as int.MaxValue minus the
 * score, as money or victory points.
 */
using UnityEngine;

public class PlayScenario3WindowRankingEntryUI : AssetPoolItem
{
    public TMPro.TextMeshProUGUI rankLbl;

    public TMPro.TextMeshProUGUI nameLbl;

    public TMPro.TextMeshProUGUI timeLbl;

    public GameObject victoryPointGrp;

    public int score { get; private set; }

    public void Init(int rank, HighScoreEntry entry, int scoreMode /* 0: time elapsed, 1: money, 2: victoryPoint */, string mapId)
    {
        rankLbl.text = rank.ToString();
        if (!string.IsNullOrEmpty(entry.Player2Name))
        {
            nameLbl.text = "{0} & {1}".FormatString(entry.PlayerName, entry.Player2Name);
        }
        else
        {
            nameLbl.text = entry.PlayerName;
        }

        if (int.TryParse(entry.Score, out int scoreNum))
        {
            score = scoreNum;
        }

        victoryPointGrp.SetActive(false);
        // Example: a stored score of 2147483547 displays as 100 in modes 1 and 2.
        const int scoreFactor = int.MaxValue;
        if (scoreMode == 2) // victoryPoint
        {
            timeLbl.text = "{0}".FormatString((scoreFactor - score).ToString());
            victoryPointGrp.SetActive(true);
        }
        else if (scoreMode == 1)
        {
            if (mapId == "frontier_202506" || mapId == "frontier_frontier_202506")
            {
                // For these two map ids a fixed amount is added before the subtraction.
                score += 302400;
            }

            timeLbl.text = "${0}".FormatString((scoreFactor - score).ToString());
        }
        else
        {
            timeLbl.text = score.FormatGameTimeShort();
        }
    }
}
