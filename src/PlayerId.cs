using UnityEngine;

namespace Common.Utils
{
    public static class PlayerId
    {
        private const string PLAYER_ID_KEY = "PlayerId";

        /// <summary>
        /// Made once and kept in PlayerPrefs, so every later call returns the same ID.
        /// </summary>
        public static string GetId()
        {
            var id = PlayerPrefs.GetString(PLAYER_ID_KEY, string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                id = System.Guid.NewGuid().ToString();
                PlayerPrefs.SetString(PLAYER_ID_KEY, id);
            }
            return id;
        }
    }
}
