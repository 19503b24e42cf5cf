/*
 * Holds one protocol message: a type from MsgTypes and a string payload of '_'-separated fields.
 * The wire form is "{", the type's one-character code, the payload and "}"; ToString builds it and
 * the string constructor parses it. A static table pairs each type with its code, and two lookup
 * dictionaries are built from that table on first use. Typed getters read fields by index and
 * return empty or zero past the end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class MsgPacket
{
    public class MsgTypeInfo
    {
        /// <summary>
        /// Numeric values run in declaration order from START = 0; the wire uses the character
        /// codes in the table below, not these numbers.
        /// </summary>
        public enum MsgTypes
        {
            START = 0, PING, PANG, DISCONNECT, CLASS_SELECT,
            CLASS_CONFIRM, MATCH_REQUEST, MATCH_LEAVE, MATCH_LEFT, MATCH_START,
            WAITING_FOR_MATCH, USER_JOINED_MATCH,
            MOVE,
            CHAT,
            BONUS_SPAWNED, BONUS_COLLECTED,
            START_CAST, STOP_CAST, END_CAST, SKILL_HIT,
            RESPAWN, RESTORE_HP,
            STATUS_UPDATE, GAME_UPDATE,
            UPDATE_PLAYER_DATA, MONITOR_DATA,
            CLIENT_VERSION_REJECT,
            SPIN_AND_WIN,
            VALIDATE_PURCHASE,
            CLIENT_BANNED,
            PURCHASE_START,
            PURCHASE_ABORTED,
			SOFT_PURCHASE,
            WATCH_ACHIEVEMENTS,
            FREE_GOLD,
			USERS_ONLINE_INFO,
			BOT_RANGE,
			FRIEND_STATUS,
			FRIEND_MATCH_REQUEST,
			FRIENDS_CHAT,
			FRIEND_MATCH_REQUEST_DECLINE,
		    FRIEND_MATCH_REQUEST_ACCEPT,

            QUEST_COMPLETE,
            QUEST_REFRESH,
            QUEST_SPECIAL_REWARD,
            LEADERBOARDS,
            FLAG_RESPAWN,
            FLAG_TAKEN,
            FLAG_DROPPED,
            FLAG_CAPTURED,
            GPSTOKEN,
            ANALYTICS
        }

        public readonly MsgTypes Type;
        public readonly string Value;
        public MsgTypeInfo(MsgTypes eType, string strCode)
        {
            Type = eType;
            Value = strCode;
        }
    };

    public MsgTypeInfo.MsgTypes Type;
    public string Data;

    /// <summary>
    /// Holds each type's one-character wire code. A type with no entry makes GetType and ToString
    /// throw KeyNotFoundException, and a repeated code or type makes CreateMap throw on Add.
    /// </summary>
    private static MsgTypeInfo[] MsgTypes = 
    {
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.START, "a"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.PING, "b"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.PANG, "c"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.DISCONNECT, "d"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.CLASS_SELECT, "e"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.CLASS_CONFIRM, "f"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.MATCH_REQUEST, "g"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.MATCH_LEAVE, "h"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.MATCH_LEFT, "i"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.MATCH_START, "l"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.WAITING_FOR_MATCH, "m"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.USER_JOINED_MATCH, "n"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.MOVE, "o"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.CHAT, "p"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.BONUS_SPAWNED, "q"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.BONUS_COLLECTED, "r"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.START_CAST, "s"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.STOP_CAST, "t"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.END_CAST, "u"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.SKILL_HIT, "v"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.RESPAWN, "z"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.RESTORE_HP, "y"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.STATUS_UPDATE, "w"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.GAME_UPDATE, "k"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.UPDATE_PLAYER_DATA, "j"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.MONITOR_DATA, "x"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.CLIENT_VERSION_REJECT, "A"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.SPIN_AND_WIN, "B"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.VALIDATE_PURCHASE, "C"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.CLIENT_BANNED, "D"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.PURCHASE_START, "E"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.PURCHASE_ABORTED, "F"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.SOFT_PURCHASE, "G"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.WATCH_ACHIEVEMENTS, "H"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.FREE_GOLD, "I"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.USERS_ONLINE_INFO, "L"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.BOT_RANGE, "M"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.FRIEND_STATUS, "N"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST, "O"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.FRIENDS_CHAT, "P"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST_DECLINE, "Q"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.FRIEND_MATCH_REQUEST_ACCEPT, "R"),
			new MsgTypeInfo(MsgTypeInfo.MsgTypes.QUEST_COMPLETE, "S"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.QUEST_REFRESH, "T"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.QUEST_SPECIAL_REWARD, "U"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.LEADERBOARDS, "V"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.FLAG_RESPAWN, "Z"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.FLAG_TAKEN, "X"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.FLAG_DROPPED, "Y"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.FLAG_CAPTURED, "W"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.GPSTOKEN, "J"),
            new MsgTypeInfo(MsgTypeInfo.MsgTypes.ANALYTICS, "K")
	    };

    private static Dictionary<string, MsgTypeInfo.MsgTypes> m_kTypesMap = null;
    private static Dictionary<MsgTypeInfo.MsgTypes, string> m_kTypesCharsMap = null;

    public static readonly char FIELDS_DELIM = '_';
    /// <summary>
    /// The payload split on FIELDS_DELIM; ClientID reads field 0.
    /// </summary>
    private readonly string[] m_Fields;
    /// <summary>
    /// Set when the type character is not in the table; such a packet has no Data or fields, and
    /// GameClient.OnDataFromServer discards it.
    /// </summary>
    public bool invalidPacket;

    public MsgPacket(MsgTypeInfo.MsgTypes eType, string strRawData)
    {
        Type = eType;
        Data = strRawData;

        // A trailing '_' is trimmed from Data, e.g. "7_" becomes "7".
        if (Data.Length > 0 && Data[Data.Length - 1] == '_')
            Data = Data.Substring(0, Data.Length - 1);

        // Fields come from the untrimmed strRawData, so "7_" gives the fields "7" and an empty
        // last one.
        m_Fields = strRawData.Split(FIELDS_DELIM);
        CreateMap();
    }

    //From a string that we received from the server: {<type char><fields separated by '_'>}
    public MsgPacket(string strPacket)
    {
        // The maps must exist before the code lookup below.
        CreateMap();
        // Replace removes every brace, including any inside the payload.
        string strClean = strPacket.Replace("{", string.Empty);
        strClean = strClean.Replace("}", string.Empty);
		
        // Takes the character after the opening brace as the type code, so strPacket must start
        // with "{" and hold at least two characters; "{c5_120}" gives "c", which is PANG.
        string strChar = strPacket[1] + string.Empty;

        if (!m_kTypesMap.ContainsKey(strChar))
        {
            invalidPacket = true;
            return;
        }

        Type = m_kTypesMap [strChar];
        // Drops the type character from the brace-free text: "{c5_120}" becomes "c5_120" and then
        // Data "5_120", with fields "5" and "120".
        Data = strClean.Substring(1, strClean.Length - 1);

        if (Data.Length > 0 && Data[Data.Length - 1] == '_')
            Data = Data.Substring(0, Data.Length - 1);

        m_Fields = Data.Split(FIELDS_DELIM);
    }

    //------------------------------------------------------------------------------------------------------------------------
    public static string GetType(MsgTypeInfo.MsgTypes eType)
    {
        // Returns the one-character code of eType, e.g. "b" for PING.
        CreateMap();
        return m_kTypesCharsMap[eType];
    }

    //------------------------------------------------------------------------------------------------------------------------
    private static void CreateMap()
    {
        // Built once on first use and kept for all packets; both maps hold the same pairs in
        // opposite directions.
        if (m_kTypesMap != null)
            return; // Already setup?

        m_kTypesMap         = new Dictionary<string, MsgTypeInfo.MsgTypes>();
        m_kTypesCharsMap    = new Dictionary<MsgTypeInfo.MsgTypes, string>();

        for (int i = 0; i < MsgTypes.Length; i++) {
            m_kTypesMap.Add(MsgTypes[i].Value, MsgTypes[i].Type);
            m_kTypesCharsMap.Add(MsgTypes[i].Type, MsgTypes[i].Value);
        }

    }
    public int ClientID()
    {
        // An empty or missing field 0 gives 0.
        return GetInt(0);
    }
    //------------------------------------------------------------------------------------------------------------------------
    public string GetField(int iIndex)
    {
        if (iIndex >= m_Fields.Length)
            return string.Empty; // Invalid Index

        string strResult = m_Fields[iIndex];
        if (strResult == (string.Empty + FIELDS_DELIM)) // character representing an empty field
            strResult = string.Empty;

        return strResult;
    }

    //------------------------------------------------------------------------------------------------------------------------
    public int GetInt(int iFieldIndex)
    {
        if (iFieldIndex >= m_Fields.Length)
            return 0; // Invalid Index
        var strVal = GetField(iFieldIndex);
        if (string.IsNullOrEmpty(strVal))
            return 0;
        // Parses with the current culture; a non-numeric field throws FormatException.
        return int.Parse(strVal);
    }
    
    //------------------------------------------------------------------------------------------------------------------------
    public float GetFloat(int iFieldIndex)
    {
        if (iFieldIndex >= m_Fields.Length)
            return 0.0f; // Invalid Index
        var strVal = GetField(iFieldIndex);
        if (string.IsNullOrEmpty(strVal))
            return 0.0f;
        // The wire always uses '.' as the decimal separator, whatever the device locale.
        return float.Parse(strVal, CultureInfo.InvariantCulture);
    }

    //------------------------------------------------------------------------------------------------------------------------
    public bool GetBool(int iFieldIndex)
    {
        // Any positive integer is true; 0, negatives and empty or missing fields are false.
        return GetInt(iFieldIndex) > 0;
    }

    //------------------------------------------------------------------------------------------------------------------------
    public override string ToString()
    {
        // Rebuilds the wire form, e.g. PING with Data "7_48" gives "{b7_48}"; Data is used as
        // trimmed, so a trailing '_' is not sent.
        return "{" + m_kTypesCharsMap[Type] + Data + "}";
    }

}
