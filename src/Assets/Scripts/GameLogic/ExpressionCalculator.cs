/*
 * Evaluates an arithmetic string with + - * /, parentheses, unary minus, decimal numbers and
 * variable names. Calucate strips spaces, then parses by recursive descent: _parseSum calls
 * _parseProduct, which calls _parseFactor, so * and / bind tighter than + and -. Every call shares
 * the static string and cursor. Variables resolve only against the dictionary given to
 * setVarObjDict.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GameLogic;

/// <summary>
/// 表达式计算：+ - * / 括号 负号 数字，以及按名字引用的逻辑变量（同一位置取最长的变量名）
/// </summary>
public static class ExpressionCalculator
{
    private static Dictionary<string, VariateObject> m_varObjDict = new Dictionary<string, VariateObject>();
    private static string m_exp;
    private static int m_pos;

    public static void setVarObjDict(Dictionary<string, VariateObject> dict)
    {
        m_varObjDict = dict;
    }

    public static double Calucate(string exp)
    {
        m_exp = exp.Replace(" ", string.Empty);
        m_pos = 0;
        double rtn = _parseSum();
        // If parsing stops early, the cursor is short of the end and the input is rejected. For
        // example, "1+2)" stops at ')' at position 3 of 4.
        if (m_pos != m_exp.Length)
            throw new FormatException("表达式错误: " + exp);
        return rtn;
    }

    // 加减
    private static double _parseSum()
    {
        double val = _parseProduct();
        // Folds left to right, so "8-3-2" gives (8-3)-2 = 3.
        while (m_pos < m_exp.Length && (m_exp[m_pos] == '+' || m_exp[m_pos] == '-'))
        {
            char op = m_exp[m_pos++];
            double right = _parseProduct();
            val = (op == '+') ? val + right : val - right;
        }
        return val;
    }

    // 乘除
    private static double _parseProduct()
    {
        double val = _parseFactor();
        while (m_pos < m_exp.Length && (m_exp[m_pos] == '*' || m_exp[m_pos] == '/'))
        {
            char op = m_exp[m_pos++];
            double right = _parseFactor();
            // A zero divisor is not checked; double arithmetic gives infinity or NaN.
            val = (op == '*') ? val * right : val / right;
        }
        return val;
    }

    // 负号、括号、数字、变量
    private static double _parseFactor()
    {
        if (m_pos >= m_exp.Length)
            throw new FormatException("表达式不完整: " + m_exp);

        char c = m_exp[m_pos];
        if (c == '-')
        {
            m_pos++;
            // Recursion lets signs stack: "--2" gives 2. In "-2*3" the sign applies to the 2
            // before the multiply.
            return -_parseFactor();
        }
        if (c == '(')
        {
            m_pos++;
            double val = _parseSum();
            if (m_pos >= m_exp.Length || m_exp[m_pos] != ')')
                throw new FormatException("缺少')': " + m_exp);
            m_pos++;
            return val;
        }
        if (char.IsDigit(c) || c == '.')
        {
            int start = m_pos;
            while (m_pos < m_exp.Length && (char.IsDigit(m_exp[m_pos]) || m_exp[m_pos] == '.'))
                m_pos++;
            // Digits and dots are taken greedily, so "1.2.3" reaches double.Parse whole and throws
            // FormatException.
            return double.Parse(m_exp.Substring(start, m_pos - start), CultureInfo.InvariantCulture);
        }

        string name = null;
        foreach (string key in m_varObjDict.Keys)
        {
            // With keys "hp" and "hpMax", the input "hpMax*2" matches both here, and the longer
            // "hpMax" wins. The comparison is ordinal, so case matters.
            if (key.Length > 0 && (name == null || key.Length > name.Length) && string.CompareOrdinal(m_exp, m_pos, key, 0, key.Length) == 0)
                name = key;
        }
        if (name == null)
            throw new FormatException("未知变量: " + m_exp.Substring(m_pos));
        m_pos += name.Length;
        return m_varObjDict[name].value;
    }
}
