/*
 * Builds the rich-text body of the score tooltip: a fixed explanation of the shot boxes, the
 * flames and the OVERKILL/OVERHEAL stamp, then the last shot's total when there is one.
 */
using System.Text;

namespace PeglinBalatroScore.Core
{
    public static class ScoreExplanation
    {
        /// <summary>The score tooltip's text (rich text): what the boxes mean, then the last shot.</summary>
        public static string Build(long lastShotTotal, bool lastShotWasHeal)
        {
            var text = new StringBuilder();
            text.Append("<b>Shot score</b>\n");
            text.Append("While the shot counts: <b>pegs hit</b> x <b>damage per peg</b> = the shot's damage.\n");
            text.Append("When the ball lands, the result box shows the total.\n");
            text.Append("Flames grow as the score nears its target, the toughest enemy or the act boss's max HP; ");
            text.Append("passing it stamps OVERKILL (OVERHEAL for healing past your max HP).");
            // A total of zero or less adds no last-shot line, so before any scoring shot the
            // tooltip holds only the explanation; otherwise the total as ScoreFormat.Format
            // renders it is followed by healing or damage.
            if (lastShotTotal > 0)
                text.Append("\n\nLast shot: <b>").Append(ScoreFormat.Format(lastShotTotal)).Append("</b> ")
                    .Append(lastShotWasHeal ? "healing" : "damage");
            return text.ToString();
        }
    }
}
