/*
 * Fills placeholder tokens in robot dialog with the player's chosen robot names and, for English
 * only, with the pronouns chosen for each robot. mPronounMap pairs each token with six pronoun
 * forms, and ScrubText picks a column by the robot's pronoun enum value.
 */
using UnityEngine;

public class RobotTextScrubber
{
    public RobotTextScrubber()
    {
    }
    /// <summary>
    /// Column 0 is the token and columns 1 to 6 are the forms, indexed by the integer value of
    /// RobotPronoun, so pronoun values above None must equal column numbers. Capitalized and
    /// lower-case rows both exist because Replace matches case exactly.
    /// </summary>
    static string[,] mPronounMap = {  { "{Subpro_1}", "She",  "He",  "They",  "Zie",  "E",    "Xe" },
                               { "{Objpro_1}", "Her",  "Him", "Them",  "Hir", "Em",   "Xem" },
                               { "{Possadj_1}", "Her",  "His", "Their", "Hir", "Eir",  "Xyr" },
                               { "{Posspro_1}", "Hers", "His", "Theirs", "Hirs", "Eirs", "Xyrs" },
                               { "{Refpro_1}", "Herself", "Himself", "Themselves", "Hirself", "Emself", "Xemself" },
                               { "{subpro_1}", "she",  "he",  "they",  "zie",  "e",    "xe" },
                               { "{objpro_1}", "her",  "him", "them",  "hir", "em",   "xem" },
                               { "{possadj_1}", "her",  "his", "their", "hir", "eir",  "xyr" },
                               { "{posspro_1}", "hers", "his", "theirs", "hirs", "eirs", "xyrs" },
                               { "{refpro_1}", "herself", "himself", "themselves", "hirself", "emself", "xemself" },

                               { "{Subpro_2}", "She",  "He",  "They",  "Zie",  "E",    "Xe" },
                               { "{Objpro_2}", "Her",  "Him", "Them",  "Hir", "Em",   "Xem" },
                               { "{Possadj_2}", "Her",  "His", "Their", "Hir", "Eir",  "Xyr" },
                               { "{Posspro_2}", "Hers", "His", "Theirs", "Hirs", "Eirs", "Xyrs" },
                               { "{Refpro_2}", "Herself", "Himself", "Themselves", "Hirself", "Emself", "Xemself" },
                               { "{subpro_2}", "she",  "he",  "they",  "zie",  "e",    "xe" },
                               { "{objpro_2}", "her",  "him", "them",  "hir", "em",   "xem" },
                               { "{possadj_2}", "her",  "his", "their", "hir", "eir",  "xyr" },
                               { "{posspro_2}", "hers", "his", "theirs", "hirs", "eirs", "xyrs" },
                               { "{refpro_2}", "herself", "himself", "themselves", "hirself", "emself", "xemself" } };

    public static string ScrubText(string text)
    {
        PlayerProgression playerProgression = EMGame.mainGame.GetComponent<GameData>().playerProgression;

        // A null name leaves its {Name_n} token in the text unchanged.
        if (playerProgression.robot1Name != null)
        {
            text = text.Replace("{Name_1}", playerProgression.robot1Name);
        }
        if (playerProgression.robot2Name != null)
        {
            text = text.Replace("{Name_2}", playerProgression.robot2Name);
        }

        //Non-English text uses gender-neutral names.
        if (Localization.language.Equals("English"))
        {
            for (int i = 0; i < mPronounMap.GetLength(0); i++)
            {
                string token = mPronounMap[i, 0];
                // The robot is chosen from the token suffix; for example "{objpro_2}" does not end
                // in "1}", so robot2Pronoun is used, and if its value is 2, column 2 gives "him".
                int robotNumber = token.EndsWith("1}") ? 1 : 2;
                PlayerProgression.RobotPronoun pronounType = robotNumber == 1
                    ? playerProgression.robot1Pronoun
                    : playerProgression.robot2Pronoun;

                // None skips the row, so its token stays in the text unreplaced.
                if (pronounType > PlayerProgression.RobotPronoun.None)
                {
                    string pronoun = mPronounMap[i, (int)pronounType];
                    text = text.Replace(token, pronoun);
                }
            }
        }

        return text;
    }
}
