// Stands in for the Google Play Games plug-in's GooglePlayGames.PlayGamesPlatform: a plain local
// sign-in. The signed-in state, the player id and the unlocked achievements are kept in PlayerPrefs,
// so they belong to the player (the folder) like the rest of the device's data. A silent sign-in
// succeeds only for a player who signed in before and did not sign out.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        // The game's achievements, as set up in the Play Games console.
        public static readonly string[] Achievements = {
            "achievement_apprentice_wizard", "achievement_blasted", "achievement_call_me_bond",
            "achievement_chillbrains", "achievement_cute_is_better", "achievement_fearsome",
            "achievement_fire_and_brimstone", "achievement_first_blood", "achievement_got_my_mind_on_money",
            "achievement_its_cold_outside", "achievement_killing_spree", "achievement_lolwut",
            "achievement_magic_alchemy", "achievement_no_escape", "achievement_pawnage",
            "achievement_priest_mastery", "achievement_shaman_mastery", "achievement_shocking",
            "achievement_shopper", "achievement_sorcerer_mastery", "achievement_support_healer",
            "achievement_terrific", "achievement_the_talking_dead", "achievement_uberboosted",
            "achievement_warlock_mastery", "achievement_wizard_mastery", "achievement_world_of_pawncraft",
            "achievement_world_of_wizards", "achievement_wrecking_ball"
        };

        private const string KEY_SIGNED_IN = "PlayGames_SignedIn";
        private const string KEY_USER_ID = "PlayGames_UserId";
        private const string KEY_ACHIEVEMENTS = "PlayGames_Achievements";

        private static PlayGamesPlatform s_pInstance;

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_pInstance == null)
                {
                    s_pInstance = new PlayGamesPlatform();
                }

                return s_pInstance;
            }
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            if (silent && !IsAuthenticated())
            {
                callback(false);
                return;
            }

            PlayerPrefs.SetInt(KEY_SIGNED_IN, 1);
            PlayerPrefs.Save();
            callback(true);
        }

        public void SignOut()
        {
            PlayerPrefs.SetInt(KEY_SIGNED_IN, 0);
            PlayerPrefs.Save();
        }

        public bool IsAuthenticated()
        {
            return PlayerPrefs.GetInt(KEY_SIGNED_IN, 0) > 0;
        }

        // Stable per player: made from the device id at the first call and kept.
        public string GetUserId()
        {
            string strId = PlayerPrefs.GetString(KEY_USER_ID, string.Empty);
            if (strId == string.Empty)
            {
                strId = "g" + PlayerPrefs.GetString("UDID", "0");
                PlayerPrefs.SetString(KEY_USER_ID, strId);
                PlayerPrefs.Save();
            }

            return strId;
        }

        public List<string> UnlockedAchievements
        {
            get
            {
                return new List<string>(PlayerPrefs.GetString(KEY_ACHIEVEMENTS, string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        public void UnlockAchievement(string achievementId, Action<bool> callback)
        {
            if (!IsAuthenticated() || Array.IndexOf(Achievements, achievementId) < 0)
            {
                callback(false);
                return;
            }

            List<string> kUnlocked = UnlockedAchievements;
            if (!kUnlocked.Contains(achievementId))
            {
                kUnlocked.Add(achievementId);
                PlayerPrefs.SetString(KEY_ACHIEVEMENTS, string.Join(",", kUnlocked.ToArray()));
                PlayerPrefs.Save();
                Debug.Log("Play Games: achievement unlocked " + achievementId);
            }

            callback(true);
        }

        public void ShowAchievementsUI()
        {
            if (!IsAuthenticated())
            {
                Debug.Log("Play Games: not signed in");
            }
            else
            {
                List<string> kUnlocked = UnlockedAchievements;
                string strList = "Play Games achievements (" + kUnlocked.Count + "/" + Achievements.Length + " unlocked):";
                foreach (string strId in Achievements)
                {
                    strList += "\n" + (kUnlocked.Contains(strId) ? "[x] " : "[ ] ") + strId;
                }

                Debug.Log(strList);
            }

            // The screen is native: the player pauses while it shows and resumes when it closes.
            Engine.ApplicationPause(true);
            Engine.ApplicationPause(false);
        }
    }
}
