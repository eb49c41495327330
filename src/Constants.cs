/*
 * Holds static game settings: mode flags for local, friends or private-room play, the player
 * count, sharing text, four names, the card tint colors and the enums for ranks, colors, actions
 * and play states.
 */
using UnityEngine;

public class Constants{

    public static string PRIVATE_ROOM_CODE;

    public static int NUM_OF_PLAYERS = 4;
    public static bool PLAY_LOCAL = true;
    public static bool PLAY_WITH_FRIENDS = false;
    public static bool CREATE_PVT_ROOM = false;
    public static bool JOIN_PVT_ROOM = false;

    public static string APP_URL = "https://itunes.apple.com/us/app/ono-addict/idYOUR_APP_ID?ls=1&mt=8";
    public static string SHARE_MSG = "I want to play Classic Ono  with you!";
    /// <summary>
    /// There are four names, the same as the default NUM_OF_PLAYERS.
    /// </summary>
    public static string[] mNames = {"Harry", "Kate", "Shirley", "William"};

    public static Color32 COLOR_RED = new Color32(244,58,58,255);
    public static Color32 COLOR_GREEN = new Color32(21,169,21,255);
    public static Color32 COLOR_YELLOW = new Color32(255,198,0,255);
    public static Color32 COLOR_BLUE = new Color32(59,85,244,255);
    /// <summary>
    /// It has the same RGB as blue, but alpha 0 makes it fully transparent.
    /// </summary>
    public static Color32 COLOR_NONE = new Color32(59,85,244,0);

    public enum RANKS
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        Nine = 9,
    }
    /// <summary>
    /// Deck casts its color loop index 0-3 into this enum and into the same order of tints, so the
    /// first four entries must stay red, green, blue, yellow. CardColorSort compares the numeric
    /// values directly.
    /// </summary>
    public enum CARD_COLORS
    {
        COLOR_RED,
        COLOR_GREEN,
        COLOR_BLUE,
        COLOR_YELLOW,
        COLOR_BLACK,
        COLOR_NONE
    }
    public enum ACTION_CARDS
    {
        None,
        PluseTwo,
        PlusFour,
        Reverse,
        Skip,
        Wild
    }
    public enum PLAY_STATE
    {
        Plus2Cards,
        Plus4Cards,
        WildCard,
        ReverseCard,
        SkipturnCard
    }
}
