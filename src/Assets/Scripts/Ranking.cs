/*
 * Keeps local copies of this week's and the all-time top scores, and a total player count, all
 * read from NCMB data store classes. Init sets up the NCMB settings object, loads or creates a
 * persistent user id, then runs a first Load. Update is meant to be called every frame and reloads
 * on a timer. RankInUpdate patches the local lists at once, writes the weekly record, and only
 * after that save returns handles the all-time record. The lists, weekBestScore, load and
 * failedCount are shared static state that the ranking query callbacks overwrite whenever they
 * arrive.
 */
using NCMB;
using System.Collections.Generic;
using System;

using UnityEngine;
using KoganeUnityLib;

// 週間ランキング, 歴代ランキング, プレイヤー総数を扱うクラス
public class Ranking
{
    //----------------
    //
    // CONST
    //
    //----------------

    // データストア上のクラスID
    private const string RankingClassName = "Ranking"; // 全週ランキングJSONファイルID
    /// <summary>
    /// Weekly records are filtered by the updateDate key, so only records saved since
    /// searchDateTime count toward this week.
    /// </summary>
    private const string WeekRankingClassName = "WeekRanking"; // 週ランキングJSONファイルID
    private const string PlayerCountClassName = "PlayerCount"; // プレイヤー数JSONファイルID

    // NCMB上のキーID
    private const string updateDateKey = "updateDate";

    /// <summary>
    /// Used as the query limit, the cap when trimming local lists, and the highest rank accepted by
    /// rankIn.
    /// </summary>
    public const int maxRank = 200; // 表示順位上限

    /// <summary>
    /// Also reused by maxUpdateTime as the retry interval in seconds after a failed load.
    /// </summary>
    private const int maxFailedCount = 10; // ロード失敗上限回数

    //----------------
    //
    // ENUM
    //
    //----------------

    // データストア上の項目キー
    private enum Key
    {
        UserId, // UserID
        UserName, // プレイヤー名
        Score, // スコア
        Count, // プレイヤー数
    }

    // ランキングタイプ
    public enum Type
    {
        Week, // 週間
        All, // 歴代
    }

    // 曜日（値は週のリセット日である月曜日までの日数）
    public enum Week
    {
        /// <summary>
        /// Each value is added as days to the current date by searchDateTime, e.g. Wednesday (-2)
        /// steps back two days to Monday.
        /// </summary>
        Monday = 0,  // 月曜日
        Tuesday = -1,  // 火曜日
        Wednesday = -2,  // 水曜日
        Thursday = -3,  // 木曜日
        Friday = -4,  // 金曜日
        Saturday = -5,  // 土曜日
        Sunday = -6,  // 日曜日
    }

    //----------------
    //
    // CLASS
    //
    //----------------

    // ランキング一件のモデル
    public class Rank
    {
        public string UserId;   // UserID
        public string UserName; // プレイヤー名
        public int Score;       // スコア
    }

    //----------------
    //
    // PROPERTY
    //
    //----------------

    public static string userId { get; private set; } // 自身のUserID

    // 歴代ランキングリスト
    public static List<Rank> allRankList { get; private set; } = new List<Rank>();

    // 週間ランキングリスト
    public static List<Rank> weekRankList { get; private set; } = new List<Rank>();

    // ランキングリスト
    public static List<Rank> rankList(Type type)
    {
        // Returns the live list instance, so a caller holding it sees later Clear and Add calls
        // from the callbacks.
        if (type == Type.Week) return weekRankList;
        else return allRankList;
    }

    // プレイヤー数
    public static int playerCount { get; private set; }

    // 今週のベストスコア
    public static int weekBestScore { get; private set; } = 0;

    // 言語に対応した現在時間を扱うプロバティ
    private static DateTime nowDateTime
    {
        get
        {
            // Japanese uses UTC+9 and Chinese or Formosan use UTC+8 regardless of device time
            // zone; any other language falls back to the device's local clock.
            if (GameManager.LanguageType == GameManager.Language.Japanese)
            {
                DateTimeOffset dateTimeOffset = System.DateTimeOffset.UtcNow;
                dateTimeOffset = dateTimeOffset.ToOffset(new TimeSpan(+9, 0, 0));
                return dateTimeOffset.DateTime;
            }
            else if (GameManager.LanguageType == GameManager.Language.Chinese ||
                     GameManager.LanguageType == GameManager.Language.Formosan)
            {
                DateTimeOffset dateTimeOffset = System.DateTimeOffset.UtcNow.ToOffset(new TimeSpan(+8, 0, 0));
                return dateTimeOffset.DateTime;
            }
            else return System.DateTime.Now;
        }
    }

    // 週間振り分け
    public static Week WeekType { get { return (Week)Enum.Parse(typeof(Week), nowDateTime.DayOfWeek.ToString(), true); } }

    // ランキング検索用時間（週換算）
    // 朝４時が日付経過する
    public static DateTime searchDateTime
    {
        get
        {
            // Wednesday 10:00 gives -2, so Monday 04:00 of this week. Monday 02:00 is before the 4
            // a.m. reset, so -7 is used, giving the previous Monday 04:00. Monday 05:00 keeps 0
            // and gives today 04:00.
            int weekDayOffset = (int)WeekType;
            if (WeekType == Week.Monday)
            {
                if (nowDateTime.Hour < 4) weekDayOffset = -7;
            }
            var date = nowDateTime.AddDays(weekDayOffset);
            return new DateTime(date.Year, date.Month, date.Day, 4, 0, 0);
        }
    }

    //----------------
    //
    // VARIABLE
    //
    //----------------

    private static bool load { get; set; } = false; // ロード結果フラグ
    /// <summary>
    /// Reset to zero each time a load is triggered, so it measures time since the last timed Load.
    /// </summary>
    private static float updateTime = 0f; // 実行経過時間（ロード頻度算出用）
    private static float maxUpdateTime                    // ロード上限時間
    {
        // load starts false, so until the first successful callback the retry interval is also 10
        // seconds.
        get { return load ? 600 : maxFailedCount; } // 通常10分ごと、失敗時10秒ごと
    }
    private static int failedCount = 0; // ロード失敗回数

    //----------------
    //
    // FUNCTION
    //
    //----------------

    // 初期化
    public static void Init()
    {
        // NCMB作法に乗っ取り初期化を行う
        GameObject resource = (GameObject)Resources.Load("NCMBSettings");
        // Renaming strips the "(Clone)" suffix Unity adds to instantiated objects.
        GameObject obj = UnityEngine.Object.Instantiate(resource);
        obj.name = resource.name;

        // The storage key is the text form of GameManager.Save.UserId; a new id is generated only
        // when nothing is stored under it yet.
        if (!DataSerializer.ExistsData(string.Format("{0}", GameManager.Save.UserId)))
        {
            // IDが存在しない場合はランダムなIDを生成
            userId = Guid.NewGuid().ToString();
            DataSerializer.SetData(string.Format("{0}", GameManager.Save.UserId), userId, true);
        }
        else
        {
            // セーブデータのIDを取得
            userId = DataSerializer.GetData<string>(string.Format("{0}", GameManager.Save.UserId));
        }

        // Loads immediately instead of waiting for the first timer interval in Update.
        Load();
    }

    // 更新
    public static void Update()
    {
        // Timed reloads stop once 10 failures in a row are counted; failedCount is only reset by a
        // successful query callback, which can still come from RankInUpdate.
        if (failedCount >= maxFailedCount)
        {
            // ロード失敗を一定回数取った場合はネット繋ぎ無しの仕様とし
            // 何もしない
            return;
        }

        // タイム加算
        updateTime += Time.unscaledDeltaTime;
        // Unscaled time keeps the timer running even when Time.timeScale is zero.
        if (updateTime >= maxUpdateTime)
        {
            // 上限に達した時間でロードを始める
            updateTime = 0;
            // Load starts three independent async queries whose callbacks may finish in any order.
            Load();
        }
    }

    // オンラインランキング更新
    // NCMBサーバーからロードしてくる
    private static void Load()
    {
        // 今週ランキング取得
        NCMBQuery<NCMBObject> weekQuery = new NCMBQuery<NCMBObject>(WeekRankingClassName);
        // 今週（月曜午前４時リセット）以内のスコアを対象とする
        weekQuery.WhereGreaterThanOrEqualTo(updateDateKey, searchDateTime);
        // スコアの大きい順に並べる
        weekQuery.OrderByDescending(Key.Score.ToString());
        // 上位マクシマムランクまで限定
        weekQuery.Limit = maxRank;
        // On error the previous list is left untouched; on success it is cleared and rebuilt from
        // the server results.
        weekQuery.FindAsync((List<NCMBObject> objList, NCMBException e) =>
        {
            if (e != null)
            {
                // 失敗（サーバー側のエラーでは起こり得ない処理）
            }
            else
            {
                // ランキングリストをリセット
                weekRankList.Clear();

                // 一覧表示
                for (int i = 0; i < objList.Count; i++)
                {
                    Rank rank = new Rank();
                    rank.UserId = System.Convert.ToString(objList[i][Key.UserId.ToString()]);
                    rank.UserName = System.Convert.ToString(objList[i][Key.UserName.ToString()]);
                    rank.Score = System.Convert.ToInt32(objList[i][Key.Score.ToString()]);
                    weekRankList.Add(rank);
                }

                // 自身の今週のベストスコアを更新
                if (weekRankList.Exists(n => n.UserId.Equals(userId)))
                {
                    // The list is ordered by descending score, so the first match is this user's
                    // highest weekly score.
                    var idx = weekRankList.FindIndex(n => n.UserId.Equals(userId));
                    weekBestScore = weekRankList[idx].Score;
                }
                else
                {
                    // Zero when this user has no entry among the fetched top records.
                    weekBestScore = 0;
                }
            }

            // 処理結果
            load = e == null ? true : false;

            // 失敗
            failedCount = e == null ? 0 : failedCount + 1;
        });

        // 歴代ランキング取得
        NCMBQuery<NCMBObject> allQuery = new NCMBQuery<NCMBObject>(RankingClassName);
        // スコアの大きい順に並べる
        allQuery.OrderByDescending(Key.Score.ToString());
        // 上位マクシマムランクまで限定
        allQuery.Limit = maxRank;
        // Both this callback and the weekly one write load and failedCount, so whichever finishes
        // last decides the final values.
        allQuery.FindAsync((List<NCMBObject> objList, NCMBException e) =>
        {
            if (e != null)
            {
                // 失敗（サーバー側のエラーでは起こり得ない処理）
            }
            else
            {
                // ランキングリストをリセット
                allRankList.Clear();

                // 一覧表示
                for (int i = 0; i < objList.Count; i++)
                {
                    Rank rank = new Rank();
                    rank.UserId = System.Convert.ToString(objList[i][Key.UserId.ToString()]);
                    rank.UserName = System.Convert.ToString(objList[i][Key.UserName.ToString()]);
                    rank.Score = System.Convert.ToInt32(objList[i][Key.Score.ToString()]);
                    allRankList.Add(rank);
                }
            }

            // 処理結果
            load = e == null ? true : false;

            // 失敗
            failedCount = e == null ? 0 : failedCount + 1;
        });

        // プレイヤー数
        NCMBQuery<NCMBObject> playerCountQuery = new NCMBQuery<NCMBObject>(PlayerCountClassName);
        // Sorted descending by Count, so objList[0] is the record with the largest count.
        playerCountQuery.OrderByDescending(Key.Count.ToString());
        playerCountQuery.FindAsync((List<NCMBObject> objList, NCMBException e) =>
        {
            if (e != null)
            {
                // 失敗（サーバー側のエラーでは起こり得ない処理）
            }
            else
            {
                playerCount = System.Convert.ToInt32(objList[0][Key.Count.ToString()]);

                // サーバーに問い合わせを仕様とした場合
                // GameManager.playCountが0以上は全てにおいて
                // 反映されていないとみなせる
                if (GameManager.playCount > 0)
                {
                    // Plays counted locally since the last successful upload are added to the
                    // server total and written back.
                    playerCount += GameManager.playCount;

                    // 反映
                    objList[0][Key.Count.ToString()] = playerCount;
                    // The local counter is cleared and saved as zero only after a successful save,
                    // so a failed save keeps the plays for the next Load.
                    objList[0].SaveAsync((NCMBException _e) =>
                    {
                        if (_e != null) return;

                        // 反映済み
                        GameManager.playCount = 0;
                        DataSerializer.SetData(string.Format("{0}", GameManager.Save.PlayCount), GameManager.playCount, false);
                    });
                }
            }
        });
    }

    // ランキング中の何位か
    public static int rankNum(int score)
    {
        // The rank is one plus the number of entries ranked ahead. With weekly scores [500, 400
        // (other), 400 (self), 300] and score 400, the loop counts 500 and the other 400, stops at
        // this user's own entry, and returns 3. With score 450 it stops at the first 400 and
        // returns 2.
        var num = 1; // 順位
        foreach (Rank rank in weekRankList)
        {
            // Entries with a strictly lower score end the count, because the list is in descending
            // order.
            if (score > rank.Score) break;
            // An equal score from another user still counts as ahead; this user's own entry does
            // not.
            if (score == rank.Score && userId == rank.UserId) break;
            num++;
        }
        return num;
    }

    // 自身のスコアはランキング内に入っているか
    public static bool rankIn(int score)
    {
        // ロード中はわからないのでFALSE
        if (!load) return false;

        // スコアチェック
        if (score <= weekBestScore) return false;

        // 順位チェック
        if (rankNum(score) > maxRank) return false;

        // Reached only after a load has succeeded, the score beats this week's best and the
        // computed rank is within maxRank.
        return true;
    }

    // 自身が記録更新した際のランキングの反映処理
    public static void RankInUpdate(int score, string userName, Action cb = null)
    {
        // 自身のベストスコアを更新
        weekBestScore = score;

        // ランキング反映処理（サーバーを介さないため擬似的に）
        if (weekRankList.Exists(n => n.UserId == userId))
        {
            // 既にスコアが存在する場合は比較して数値処理
            var idx = weekRankList.FindIndex(n => n.UserId == userId);
            // The weekly score is replaced outright, unlike the all-time branch, which keeps the
            // higher value with Math.Max.
            weekRankList[idx].Score = score;
            weekRankList[idx].UserName = userName;

            // 降順に並べ替え
            weekRankList.Sort((Rank a, Rank b) => b.Score - a.Score);
        }
        else
        {
            // スコアが存在しない場合は追加して並べ替え
            var r = new Rank();
            r.UserId = userId;
            r.UserName = userName;
            r.Score = score;
            // After adding, the list is sorted by b.Score - a.Score, which puts it in descending
            // order before it is trimmed.
            weekRankList.Add(r);

            // 降順に並べ替え
            weekRankList.Sort((Rank a, Rank b) => b.Score - a.Score);

            // リストが上限以下になるように削る
            if (weekRankList.Count > maxRank) weekRankList.RemoveSince(maxRank);
        }

        // Receives the result of the weekly save. The local all-time list is patched whatever that
        // result is, but the server is queried only when it is null.
        Action<NCMBException> saveAllRank = delegate (NCMBException _e) // 歴代ランキング保存処理
        {
            // ランキング反映処理（サーバーを介さないため擬似的に）
            if (allRankList.Count < maxRank || allRankList.Exists(n => n.Score <= score))
            {
                // The score qualifies when the local list is not full or when it equals or beats
                // at least one existing entry.
                if (allRankList.Exists(n => n.UserId == userId))
                {
                    // 既にスコアが存在する場合はスコアを更新
                    var idx = allRankList.FindIndex(n => n.UserId == userId);
                    // Keeps the better of the stored and new all-time score.
                    allRankList[idx].Score = Math.Max(allRankList[idx].Score, score);
                    allRankList[idx].UserName = userName;

                    // 降順に並べ替え
                    allRankList.Sort((Rank a, Rank b) => b.Score - a.Score);
                }
                else
                {
                    // スコアが存在しない場合は追加して並べ替え
                    var r = new Rank();
                    r.UserId = userId;
                    r.UserName = userName;
                    r.Score = score;
                    allRankList.Add(r);

                    // 降順に並べ替え
                    allRankList.Sort((Rank a, Rank b) => b.Score - a.Score);

                    // リストが上限以下になるように削る
                    if (allRankList.Count > maxRank) allRankList.RemoveSince(maxRank);
                }


                // サーバーに問い合わせ
                if (_e == null)
                {
                    // Fetches the current server top records again to find this user's own entries
                    // there.
                    NCMBQuery<NCMBObject> allQuery = new NCMBQuery<NCMBObject>(RankingClassName);
                    allQuery.OrderByDescending(Key.Score.ToString());
                    allQuery.Limit = maxRank;
                    allQuery.FindAsync((List<NCMBObject> objList, NCMBException e) =>
                    {
                        if (e != null)
                        {
                            // 失敗（サーバー側のエラーでは起こり得ない処理）
                        }
                        else
                        {
                            // 自身のIDが含まれるスコアを検索
                            List<NCMBObject> ncmbList = objList.FindAll(n => System.Convert.ToString(n[Key.UserId.ToString()]) == userId);

                            // リストにデータ有り
                            if (ncmbList.Count > 0)
                            {
                                // 先頭は上書き対象、それ以外は消去対象
                                for (int i = 0; i < ncmbList.Count; i++)
                                {
                                    // FindAll keeps objList's descending order, so index 0 is this
                                    // user's highest record and gets updated; any further
                                    // duplicates are deleted.
                                    NCMBObject obj = ncmbList[i];
                                    if (i > 0)
                                    {
                                        // 二つ以上ある場合消去
                                        obj.DeleteAsync();
                                    }
                                    else
                                    {
                                        // スコアを比較して上書き
                                        int own = System.Convert.ToInt32(obj[Key.Score.ToString()]);
                                        // The server record is overwritten only by a strictly
                                        // higher score.
                                        if (score > own)
                                        {
                                            obj[Key.UserName.ToString()] = userName;
                                            obj[Key.Score.ToString()] = score;
                                            obj.SaveAsync();
                                        }
                                    }
                                }
                            }
                            else // リストに自身の名前なし
                            {
                                // リストにランキングに入っているスコアあり
                                if (objList.Count < maxRank || objList.Exists(n => System.Convert.ToInt32(n[Key.Score.ToString()]) <= score))
                                {
                                    // 新規作成
                                    NCMBObject obj = new NCMBObject(RankingClassName);
                                    // A new record is created only if the server board is not full
                                    // or the score equals or beats one of its entries.
                                    obj.Add(Key.UserId.ToString(), userId);
                                    obj.Add(Key.UserName.ToString(), userName);
                                    obj.Add(Key.Score.ToString(), score);
                                    obj.SaveAsync();
                                }
                            }
                        }

                        // 処理結果
                        load = e == null ? true : false;

                        // 失敗
                        failedCount = e == null ? 0 : failedCount + 1;
                    });
                }
            }
            else
            {
                // Logged when the score qualifies for neither an empty slot nor any existing
                // all-time entry.
                Debug.Log("オールランクリスト該当外");
            }
        };

        // サーバー反映処理
        NCMBQuery<NCMBObject> ownWeekQuery = new NCMBQuery<NCMBObject>(WeekRankingClassName);
        // Restricts the query to this user's records saved within the current week.
        ownWeekQuery.WhereGreaterThanOrEqualTo(updateDateKey, searchDateTime);
        ownWeekQuery.WhereEqualTo(Key.UserId.ToString(), userId);
        ownWeekQuery.Limit = maxRank;
        ownWeekQuery.FindAsync((List<NCMBObject> objList, NCMBException e) =>
        {
            // The query error is passed on, so the all-time step still patches the local list but
            // skips the server write.
            if (e != null)
            {
                // 失敗（サーバー側のエラーでは起こり得ない処理）
                saveAllRank(e);
            }
            else
            {
                // 通信障害でデータなしと判断しているかもしれないため
                // データなしと断定させないように処理
                if (objList.Count > 0) // 自身のデータレコードあり
                {
                    // 週データありなら上書き（増えないように）
                    NCMBObject obj = objList[0];
                    // The existing weekly record is reused so the user keeps a single weekly
                    // entry, and its score is overwritten with the new value.
                    obj[Key.UserName.ToString()] = userName;
                    obj[Key.Score.ToString()] = score;
                    obj.SaveAsync((NCMBException _e) =>
                    {
                        saveAllRank(_e);
                    });
                }
                else // なし
                {
                    // 週データなし
                    NCMBObject obj = new NCMBObject(WeekRankingClassName);
                    // Created only when the query succeeded and returned no weekly record for this
                    // user.
                    obj.Add(Key.UserId.ToString(), userId);
                    obj.Add(Key.UserName.ToString(), userName);
                    obj.Add(Key.Score.ToString(), score);
                    obj.SaveAsync((NCMBException _e) =>
                    {
                        saveAllRank(_e);
                    });
                }
            }

            // 処理結果
            load = e == null ? true : false;

            // 失敗
            failedCount = e == null ? 0 : failedCount + 1;
        });

        // Runs synchronously as soon as the queries start, before any callback, so cb sees the
        // locally patched lists but not the server results.
        if (cb != null) cb();
    }
}
