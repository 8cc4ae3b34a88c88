/*
 * Random draws: a percent chance is turned into an integer roll, and a dictionary key is picked by
 * walking its weights in turn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// 確率計算するよん
/// </summary>
public static class ProbabilityCalclator
{
    /// <summary>
    /// 確率を計算して抽選する
    /// </summary>
    /// <param name="percent">0.0f～100.0fの確率を指定する</param>
    /// <returns>trueなら」成功、falseなら失敗</returns>
    public static bool DetectFromPercent(int percent)
    {
        return DetectFromPercent((float)percent);
    }
    public static bool DetectFromPercent(float percent)
    {
        int mark = 0;

        // Counts the digits after the decimal point in the invariant text form, so the percent can
        // be scaled to a whole number. For 12.5, mark is 1, scale 10, rate 1000 and result 125, so
        // a Random.Range(0, 1000) roll below 125 succeeds 12.5% of the time. For 30 there is no
        // point, so the roll is 0 to 99 against 30.
        if (percent.ToString(CultureInfo.InvariantCulture).IndexOf(".") > 0)
        {
            mark = percent.ToString(CultureInfo.InvariantCulture).Split('.')[1].Length;
        }

        int scale = (int)Mathf.Pow(10, mark);
        int rate = 100 * scale;

        int result = (int)(scale * percent);

        return (Random.Range(0, rate) < result);
    }

    /// <summary>
    /// 割合が整数Dictionaryからランダムに選択する
    /// </summary>
    /// <typeparam name="T">ランダムに欲しいDictionaryのキーの型</typeparam>
    /// <param name="targetDict">整数(割合)をValueにもつDictionary</param>
    /// <returns>抽出したDictionaryのキー</returns>
    public static T DetermineFromDict<T>(Dictionary<T, int> targetDict)
    {
        // 引数で指定されたDictionaryを数え小数のDictionaryに変換する
        var convertDict = new Dictionary<T, float>();
        foreach (var item in targetDict)
        {
            // The integer weights are copied unchanged as floats, and the float overload does the
            // draw.
            convertDict.Add(item.Key, item.Value);
        }
        return DetermineFromDict<T>(convertDict);
    }

    /// <summary>
    /// 変換された小数Dictionaryでランダム抽選する処理
    /// </summary>
    /// <typeparam name="T">ランダムに欲しいDictionaryのキーの型</typeparam>
    /// <returns>抽出したDictionaryのキー</returns>
    public static T DetermineFromDict<T>(Dictionary<T, float> targetDict)
    {
        float sum = 0f; // サイコロ最大値 Dictionaryの合計値
        foreach (var item in new List<float>(targetDict.Values))
        {
            sum += item;
        }

        // Subtracts each weight in dictionary enumeration order until the roll falls to zero or
        // below. With weights a=1 and b=3 the sum is 4; a roll of 2.5 leaves 1.5 after a and -1.5
        // after b, so b is returned.
        float temp = Random.Range(0, sum); // サイコロを振る
        foreach (var item in targetDict)
        {
            temp -= item.Value;
            if (temp <= 0.0f) // Dictionaryの値を引いてくサイコロ
            {
                return item.Key; //Dictionaryのキー
            }
        }

        Debug.LogError("抽選ができませんでした");
        // なんか選抜できなかったら、とりま一番目のKeyをかえしとく
        return new List<T>(targetDict.Keys)[0];
    }
}
