/*
 * Loads two game tables into a lazily created singleton and answers lookups by level. init copies
 * each revise row's ten amusement/feeling pairs into a list keyed by row id. It also turns each
 * reaction row into a ReactionData with six "doing" and two "end" keyword/text slots.
 * getReviseData and getReactionText take a 1-based level and turn it into a list index; the
 * reaction lookup filters a slot's texts by the caller's keywords and picks one. init must run
 * before any lookup, and calling it again appends entries rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZealTblDataManager
{
    /// <summary>
    /// One amusement/feeling pair. getReviseData returns the instance stored in the dictionary, so
    /// a caller that changes its fields changes later lookups too.
    /// </summary>
    public class ReviseData
    {
        public float Amusement;
        public float Feeling;
        public ReviseData(float amu, float fel)
        {
            Amusement = amu;
            Feeling = fel;
        }
    }

    /// <summary>
    /// The lists are parallel: keywords entry i belongs to reaction entry i. _buildText relies on
    /// this by indexing the text list with the keyword list's index.
    /// </summary>
    public class ReactionData
    {
        public List<List<string>> DoingKeywordsList = new List<List<string>>();
        public List<string> DoingReactionList = new List<string>();
        public List<List<string>> EndKeywordsList = new List<List<string>>();
        public List<string> EndReactionList = new List<string>();
    }

    static ZealTblDataManager _instance;
    Dictionary<int, List<ReviseData>> _reviseDataDict = new Dictionary<int, List<ReviseData>>();
    List<ReactionData> _reactionDataList = new List<ReactionData>();

    private ZealTblDataManager()
    { }

    public static ZealTblDataManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ZealTblDataManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Placeholder token inside reaction texts; _buildText replaces it with one of the matched
    /// keywords.
    /// </summary>
    private string _mateChar = "[]";

    public void init()
    {
        Dictionary<int, TBL_ZealRevise> reviseDict = TableDataManager<TBL_ZealRevise>.instance.getTbls(0);
        if (reviseDict != null)
        {
            foreach(KeyValuePair<int, TBL_ZealRevise> pair in reviseDict)
            {
                // Lists are only created when missing, so rows are appended to any list already
                // held for that key.
                if (!_reviseDataDict.ContainsKey(pair.Key))
                {
                    _reviseDataDict[pair.Key] = new List<ReviseData>();
                }
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement1, pair.Value.Feeling1));
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement2, pair.Value.Feeling2));
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement3, pair.Value.Feeling3));
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement4, pair.Value.Feeling4));
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement5, pair.Value.Feeling5));
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement6, pair.Value.Feeling6));
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement7, pair.Value.Feeling7));
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement8, pair.Value.Feeling8));
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement9, pair.Value.Feeling9));
                _reviseDataDict[pair.Key].Add(new ReviseData(pair.Value.Amusement10, pair.Value.Feeling10));
            }
        }

        Dictionary<int, TBL_ZealReaction> reactionDict = TableDataManager<TBL_ZealReaction>.instance.getTbls(0);
        if (reactionDict != null)
        {
            // Reaction levels are positions in this enumeration order of the table's values, not
            // row keys.
            foreach (TBL_ZealReaction tbl in reactionDict.Values)
            {
                ReactionData data = new ReactionData();
                data.DoingKeywordsList.Add(_buildKeywords(tbl.DoingKeyWord1));
                data.DoingKeywordsList.Add(_buildKeywords(tbl.DoingKeyWord2));
                data.DoingKeywordsList.Add(_buildKeywords(tbl.DoingKeyWord3));
                data.DoingKeywordsList.Add(_buildKeywords(tbl.DoingKeyWord4));
                data.DoingKeywordsList.Add(_buildKeywords(tbl.DoingKeyWord5));
                data.DoingKeywordsList.Add(_buildKeywords(tbl.DoingKeyWord6));

                data.DoingReactionList.Add(tbl.DoingReAction1);
                data.DoingReactionList.Add(tbl.DoingReAction2);
                data.DoingReactionList.Add(tbl.DoingReAction3);
                data.DoingReactionList.Add(tbl.DoingReAction4);
                data.DoingReactionList.Add(tbl.DoingReAction5);
                data.DoingReactionList.Add(tbl.DoingReAction6);

                data.EndKeywordsList.Add(_buildKeywords(tbl.EndKeyWord1));
                data.EndKeywordsList.Add(_buildKeywords(tbl.EndKeyWord2));

                data.EndReactionList.Add(tbl.EndReAction1);
                data.EndReactionList.Add(tbl.EndReAction2);
                _reactionDataList.Add(data);
            }
        }
    }

    private List<string> _buildKeywords(string text)
    {
        List<string> ret = new List<string>();
        // Splits on commas and drops empty pieces, so "a,,b" yields ["a","b"] and an empty string
        // yields an empty list; spaces around pieces are kept.
        foreach (string p in text.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            ret.Add(p);
        }
        return ret;
    }

    private string _buildText(List<string> keywords, List<List<string>> keywordsList, List<string> textList)
    {
        List<string> displayTextList = new List<string>();
        for (int i = 0; i < keywordsList.Count; i++)
        {
            // filterText is the result of intersecting the caller's keywords with this slot's
            // keywords; the branches below use only its count.
            List<string> filterText = Func.Intersection(keywords, keywordsList[i]);
            string text = textList[i];
            // A text with the placeholder is a candidate only when filterText is non-empty, even
            // if the caller passed no keywords. A plain text is a candidate when the caller passed
            // no keywords or filterText is non-empty.
            if (text.Contains(_mateChar))
            {
                if (filterText.Count > 0)
                {
                    displayTextList.Add(text.Replace(_mateChar, Func.Random(filterText.ToArray())));
                }
            }
            else if(keywords.Count == 0 || filterText.Count > 0)
            {
                displayTextList.Add(text);
            }
        }
        // The candidate array can be empty when no slot qualified.
        return Func.Random(displayTextList.ToArray());
    }

    public ReviseData getReviseData(int id, int ZealLevel)
    {
        List<ReviseData> dataList = null;
        if (!_reviseDataDict.TryGetValue(id, out dataList))
        {
            Debug.LogError("Not found ZealRevise Data ! ID:"+id);
            return null;
        }
        // Levels are 1-based: level 1 reads index 0 and level 10 reads index 9. With ten entries
        // per id, level 0 or 11 is rejected. The logged LV is the decremented value.
        ZealLevel--;
        if (ZealLevel < 0 || ZealLevel >= dataList.Count)
        {
            Debug.LogError("Error!: ZealRevise Data ID:" + id + " LV:" + ZealLevel);
            return null;
        }
        else
        {
            return dataList[ZealLevel];
        }
    }

    /// <summary>
    /// type 0 uses the six doing slots and type 1 the two end slots. Any other type with a valid
    /// level falls through to string.Empty without logging.
    /// </summary>
    public string getReactionText(int ZealLevel, List<string> keywords, int type)
    {
        // Level N selects the Nth loaded ReactionData; an out-of-range level logs the decremented
        // value and returns string.Empty.
        ZealLevel--;
        if (ZealLevel >= 0 && ZealLevel < _reactionDataList.Count)
        {
            if (type == 0)
            {
                return _buildText(keywords, _reactionDataList[ZealLevel].DoingKeywordsList, _reactionDataList[ZealLevel].DoingReactionList);
            }
            else if (type == 1)
            {
                return _buildText(keywords, _reactionDataList[ZealLevel].EndKeywordsList, _reactionDataList[ZealLevel].EndReactionList);
            }
        }
        else
        {
            Debug.LogError("Error!: Zeal Level:" + ZealLevel);
        }
        return string.Empty;

    }
}
