/*
 * Builds twelve dice faces as string arrays from the card letters in CARD_MAP, in which each
 * letter is paired with one share ("1"–"6") and one common ("*", "#", "@"). GenerateCubeFaces
 * first gives every face a common and a share, then adds letter cards according to the cube size,
 * and finally clears any share or common that matches a placed letter. Every placement after the
 * first step goes through TryPlaceUOnFace, so a face holds at most one letter. The randomness
 * comes from Globals.Range, through the Shuffle helpers and direct calls.
 */
using System;
using System.Collections.Generic;

public static class CubeFaceGenerator
{
    /// <summary>
    /// Each of the twelve letters maps to a (share, common) pair. Each share is used by exactly two
    /// letters and each common by exactly four; for example, "R" maps to share "1" and common "*".
    /// </summary>
    private static readonly Dictionary<string, Tuple<string,string>> CARD_MAP = new Dictionary<string, Tuple<string,string>>
    {
        {"R", Tuple.Create("1","*")}, {"B", Tuple.Create("1","#")},
        {"P", Tuple.Create("2","@")}, {"I", Tuple.Create("2","*")},
        {"D", Tuple.Create("3","#")}, {"S", Tuple.Create("3","@")},
        {"E", Tuple.Create("4","*")}, {"W", Tuple.Create("4","#")},
        {"N", Tuple.Create("5","@")}, {"O", Tuple.Create("5","*")},
        {"M", Tuple.Create("6","#")}, {"F", Tuple.Create("6","@")}
    };

    private static readonly string[] COMMONS = new string[]{"*","#","@"};
    private static readonly string[] SHARES  = new string[]{"1","2","3","4","5","6"};
    /// <summary>
    /// Filler tokens used only on large cubes, to bring every face up to four entries.
    /// </summary>
    private static readonly string[] SPECIAL_TOKENS = new string[]{"CLR","FLL","DRN","RRL"};

    private const int FACES = 12;

    /// <summary>
    /// Pipeline: active letters come from both players, and future letters are split by index into
    /// a small pool and a medium pool. The base common and share are placed before any letter,
    /// because TryPlaceUOnFace and PlaceActiveUWithCoverage test what the face already contains.
    /// </summary>
    public static string[][] GenerateCubeFaces(
        string[] playerU, string[] opponentU,
        string[] futurePlayerU, string[] futureOpponentU,
        CubeSize size)
    {
        List<string> activeU = UnionDistinctValidU(playerU, opponentU);

        List<string> future4Pool, future5Pool;
        PrepareFuturePools(futurePlayerU, futureOpponentU, out future4Pool, out future5Pool);

        // 1. каждая грань: 1 общая + 1 доля
        List<string>[] faces = new List<string>[FACES];
        for (int i=0;i<FACES;i++)
            faces[i] = new List<string>(4);

        PlaceCommonsRoundRobin(faces);
        PlaceSharesBalanced(faces, activeU);

        // 2. вставка U по размеру кубика
        switch (size)
        {
            // Small cubes get only the future letters at index 0, with no active letters.
            case CubeSize.Small:
            {
                PlaceFutureUOnSmall(faces, future4Pool);
                break;
            }
            // Medium cubes give each active letter up to two faces, then add the future letters at
            // index 1.
            case CubeSize.Medium:
            {
                PlaceActiveUWithCoverage(faces, activeU, 2);
                PlaceRareFutureU(faces, future5Pool);
                break;
            }
            // Any other size gives each active letter up to three faces, then pads every face to
            // four entries with special tokens.
            default:
            {
                PlaceActiveUWithCoverage(faces, activeU, 3);
                EnsureFourSlotsOnLarge(faces);
                break;
            }
        }

        // 3. Фиксация конфликтов
        FixConflictsLocal(faces);

        // 4. материализация
        string[][] res = new string[FACES][];
        for (int i=0;i<FACES;i++)
            res[i] = faces[i].ToArray();
        return res;
    }

    /// <summary>
    /// Merges both arrays and keeps only strings that are keys of CARD_MAP; duplicates collapse
    /// through the ordinal set. A null array contributes nothing.
    /// </summary>
    private static List<string> UnionDistinctValidU(string[] a, string[] b)
    {
        var set = new HashSet<string>(StringComparer.Ordinal);
        if (a!=null) for (int i=0;i<a.Length;i++)
        {
            if (!string.IsNullOrEmpty(a[i]) && CARD_MAP.ContainsKey(a[i]))
                set.Add(a[i]);
        }
        if (b!=null) for (int i=0;i<b.Length;i++)
        {
            if (!string.IsNullOrEmpty(b[i]) && CARD_MAP.ContainsKey(b[i]))
                set.Add(b[i]);
        }
        var list = new List<string>(set.Count);
        foreach (var s in set) list.Add(s);
        return list;
    }

    /// <summary>
    /// For each face with fewer than four entries, takes the next token from a rotating cursor with
    /// a random start. If the face already holds that token, it tries the following one once and
    /// keeps the first token if the second is also present. Example: face ["*","1","R"] with pool 2
    /// receives "DRN".
    /// </summary>
    private static void EnsureFourSlotsOnLarge(List<string>[] faces)
    {
        var specials = SPECIAL_TOKENS;
        int pool = Globals.Range(0, specials.Length);
        for (int f=0; f<FACES; f++)
        {
            while (faces[f].Count < 4)
            {
                string t = specials[pool % specials.Length]; pool++;
                if (Contains(faces[f], t))
                {
                    string t2 = specials[pool % specials.Length]; pool++;
                    if (!Contains(faces[f], t2)) t = t2;
                }
                faces[f].Add(t);
            }
        }
    }

    /// <summary>
    /// Index 0 of each future array feeds the small pool and index 1 feeds the medium pool. After
    /// validation and de-duplication, each pool holds zero to two letters.
    /// </summary>
    private static void PrepareFuturePools(
        string[] futurePlayerU, string[] futureOpponentU,
        out List<string> future4Pool, out List<string> future5Pool)
    {
        future4Pool = new List<string>(2);
        future5Pool = new List<string>(2);

        string p4 = GetFutureIndexValid(futurePlayerU, 0);
        string o4 = GetFutureIndexValid(futureOpponentU, 0);
        string p5 = GetFutureIndexValid(futurePlayerU, 1);
        string o5 = GetFutureIndexValid(futureOpponentU, 1);

        AddUniqueIfNotNull(future4Pool, p4);
        AddUniqueIfNotNull(future4Pool, o4);
        AddUniqueIfNotNull(future5Pool, p5);
        AddUniqueIfNotNull(future5Pool, o5);
    }

    /// <summary>
    /// Returns null when the array is null, the index is out of range, or the entry is empty or not
    /// a CARD_MAP key.
    /// </summary>
    private static string GetFutureIndexValid(string[] arr, int idx)
    {
        if (arr == null) return null;
        if (idx < 0 || idx >= arr.Length) return null;
        var s = arr[idx];
        if (string.IsNullOrEmpty(s)) return null;
        if (!CARD_MAP.ContainsKey(s)) return null;
        return s;
    }

    private static void AddUniqueIfNotNull(List<string> list, string val)
    {
        if (val == null) return;
        for (int i=0;i<list.Count;i++) if (list[i]==val) return;
        list.Add(val);
    }

    // ---------- коммоны и доли ----------
    private static void PlaceCommonsRoundRobin(List<string>[] faces)
    {
        string[] cm = COMMONS;
        int start = Globals.Range(0, cm.Length);
        for (int i=0;i<FACES;i++)
        {
            string c = cm[(i+start)%cm.Length];
            faces[i].Add(c);
        }
    }

    /// <summary>
    /// Draws one share per face using weighted random selection. Every share starts with weight 1
    /// and gains 0.75 for each active letter mapped to it. Example: with active letters "R" and
    /// "B", both mapped to "1", the weights are 2.5,1,1,1,1,1 and sum to 7.5, so "1" is drawn with
    /// probability 2.5/7.5 ≈ 0.33.
    /// </summary>
    private static void PlaceSharesBalanced(List<string>[] faces, List<string> activeU)
    {
        float[] w = new float[SHARES.Length];
        for (int i=0;i<w.Length;i++) w[i]=1f;
        for (int i=0;i<activeU.Count;i++)
        {
            string u = activeU[i];
            string one = CARD_MAP[u].Item1;
            int idx = IndexOfInArray(SHARES, one);
            if (idx>=0) w[idx]+= 0.75f;
        }
        // The weights are normalised into a cumulative prefix whose last entry is about 1.
        double sum=0; for(int i=0;i<w.Length;i++) sum += Math.Max(0.0001f, w[i]);
        double[] prefix = new double[w.Length];
        double acc=0;
        for(int i=0;i<w.Length;i++)
        {
            acc += Math.Max(0.0001, (double)w[i])/sum; prefix[i]=acc;
        }
        for (int k=0;k<FACES;k++)
        {
            double r = Globals.Range(0.0f, 1.0f);
            int pick=0;
            // Picks the first bucket whose prefix reaches r. If r falls beyond every prefix, pick
            // stays at 0.
            for(int i=0;i<prefix.Length;i++) if (r<=prefix[i]) { pick=i; break; }
            faces[k].Add(SHARES[pick]);
        }
    }

    /// <summary>
    /// Places at most two letters, trying faces in shuffled order. Pass 0 uses only letters not yet
    /// placed; pass 1 allows a letter already placed to go on another face when the count is still
    /// short.
    /// </summary>
    private static void PlaceFutureUOnSmall(List<string>[] faces, List<string> future4Pool)
    {
        if (future4Pool==null || future4Pool.Count==0) return;
        int need = future4Pool.Count; if (need>2) need=2;
        int[] faceOrder = Sequence(0, FACES); Shuffle(faceOrder);
        string[] pool4 = future4Pool.ToArray(); Shuffle(pool4);
        int added=0;
        bool[] used = new bool[pool4.Length];
        for (int pass=0;pass<2 && added<need;pass++)
        for (int i=0;i<faceOrder.Length && added<need;i++)
        {
            int f = faceOrder[i];
            for (int j=0;j<pool4.Length && added<need;j++)
            {
                if (pass==0 && used[j]) continue;
                if (TryPlaceUOnFace(faces, f, pool4[j], true, true))
                { used[j]=true; added++; }
            }
        }
    }

    /// <summary>
    /// Each medium-pool letter is placed on at most one face: the first face in a single shuffled
    /// order that accepts it.
    /// </summary>
    private static void PlaceRareFutureU(List<string>[] faces, List<string> future5Pool)
    {
        if (future5Pool==null || future5Pool.Count==0) return;
        int[] faceOrder = Sequence(0, FACES); Shuffle(faceOrder);
        for (int i=0;i<future5Pool.Count;i++)
        {
            string u = future5Pool[i];
            bool placed=false;
            for (int j=0;j<faceOrder.Length && !placed;j++)
            {
                if (TryPlaceUOnFace(faces, faceOrder[j], u, true, true))
                    placed = true;
            }
        }
    }

    /// <summary>
    /// Tries to place each active letter on perU faces, skipping faces that already have three or
    /// more entries. The face order is reshuffled after every sweep. The guard caps the sweeps at
    /// 200, so a letter that fits nowhere cannot loop forever.
    /// </summary>
    private static void PlaceActiveUWithCoverage(List<string>[] faces, List<string> activeU, int perU)
    {
        int[] faceOrder = Sequence(0, FACES); Shuffle(faceOrder);
        for (int i=0;i<activeU.Count;i++)
        {
            string u = activeU[i];
            int put=0, guard=200;
            while (put<perU && guard-- >0)
            {
                for (int j=0;j<faceOrder.Length && put<perU;j++)
                {
                    int f = faceOrder[j];
                    if (faces[f].Count >= 3) continue;
                    if (TryPlaceUOnFace(faces, f, u, true, true)) put++;
                }
                Shuffle(faceOrder);
            }
        }
    }

    /// <summary>
    /// Refuses a face that already holds any letter or holds this letter's share. When
    /// forbidCommonConflict is set, it also refuses a face holding this letter's common. Example:
    /// "R" (share "1", common "*") fits ["#","3"] but not ["*","2"].
    /// </summary>
    private static bool TryPlaceUOnFace(List<string>[] faces, int faceIdx, string u, bool allowSwapShare, bool forbidCommonConflict)
    {
        Tuple<string,string> map;
        if (!CARD_MAP.TryGetValue(u, out map)) return false;
        string share = map.Item1;
        string common = map.Item2;

        var face = faces[faceIdx];
        if (FaceHasU(face)) return false;
        if (Contains(face, share)) return false;
        if (forbidCommonConflict && Contains(face, common)) return false;

        if (Contains(face, share) && allowSwapShare)
        {
            string swap = FindAltShare(face, share);
            if (swap!=null) ReplaceOnce(face, share, swap);
            if (Contains(face, share)) return false;
        }

        face.Add(u);
        return true;
    }

    /// <summary>
    /// Adds three or four tokens from its own local list to faces that have fewer than four
    /// entries, in shuffled face order.
    /// </summary>
    private static void PlaceSpecials(List<string>[] faces)
    {
        string[] spec = new string[]{"ZERO","LOCK","REROLL","NEIGHBOR"};
        int put = (int)Globals.Range(3, 5); // 3..4
        int[] faceOrder = Sequence(0, FACES); Shuffle(faceOrder);
        for (int i=0,added=0;i<faceOrder.Length && added<put;i++)
        {
            int f = faceOrder[i];
            if (faces[f].Count < 4)
            {
                faces[f].Add(spec[added % spec.Length]);
                added++;
            }
        }
    }

    /// <summary>
    /// For each face that holds a letter, a matching share is swapped for the first share not
    /// already on the face, or removed if none is free. If the letter's common is present, the
    /// letter itself is removed.
    /// </summary>
    private static void FixConflictsLocal(List<string>[] faces)
    {
        for (int f=0; f<FACES; f++)
        {
            var face = faces[f];
            string u = FindU(face);
            if (u!=null)
            {
                Tuple<string,string> map = CARD_MAP[u];
                string share = map.Item1;
                string common= map.Item2;
                if (Contains(face, share))
                {
                    string alt = FindAltShare(face, share);
                    if (alt!=null) ReplaceOnce(face, share, alt);
                    else RemoveOnce(face, share);
                }
                if (Contains(face, common))
                {
                    RemoveOnce(face, u);
                }
            }
        }
    }

    private static int IndexOfInArray(string[] arr, string val)
    {
        for (int i=0;i<arr.Length;i++) if (arr[i]==val) return i;
        return -1;
    }

    private static bool Contains(List<string> list, string val)
    {
        for (int i=0;i<list.Count;i++) if (list[i]==val) return true;
        return false;
    }

    /// <summary>
    /// A face holds a letter when any entry is a CARD_MAP key.
    /// </summary>
    private static bool FaceHasU(List<string> face)
    {
        for (int i=0;i<face.Count;i++)
            if (CARD_MAP.ContainsKey(face[i])) return true;
        return false;
    }

    /// <summary>
    /// Returns the first share in "1"–"6" order that differs from forbidden and is not already on
    /// the face, or null if none qualifies.
    /// </summary>
    private static string FindAltShare(List<string> face, string forbidden)
    {
        for (int i=0;i<SHARES.Length;i++)
        {
            string cand = SHARES[i];
            if (cand==forbidden) continue;
            if (!Contains(face, cand)) return cand;
        }
        return null;
    }

    private static void ReplaceOnce(List<string> list, string from, string to)
    {
        for (int i=0;i<list.Count;i++)
        if (list[i]==from) { list[i]=to; return; }
    }

    private static void RemoveOnce(List<string> list, string val)
    {
        for (int i=0;i<list.Count;i++)
            if (list[i]==val) { list.RemoveAt(i); return; }
    }

    private static int[] Sequence(int start, int count)
    {
        int[] a = new int[count];
        for (int i=0;i<count;i++) a[i]=start+i;
        return a;
    }

    /// <summary>
    /// Fisher–Yates shuffle, which expects Globals.Range(0, i+1) to return an index from 0 to i.
    /// </summary>
    private static void Shuffle(int[] arr)
    {
        for (int i=arr.Length-1;i>0;i--)
        {
            int j = (int)Globals.Range(0, i+1);
            int t = arr[i]; arr[i]=arr[j]; arr[j]=t;
        }
    }
    private static void Shuffle(string[] arr)
    {
        for (int i=arr.Length-1;i>0;i--)
        {
            int j = (int)Globals.Range(0, i+1);
            string t = arr[i]; arr[i]=arr[j]; arr[j]=t;
        }
    }

    /// <summary>
    /// Returns the first entry that is a CARD_MAP key, or null if the face holds no letter.
    /// </summary>
    private static string FindU(List<string> face)
    {
        for (int i=0;i<face.Count;i++)
            if (CARD_MAP.ContainsKey(face[i])) return face[i];
        return null;
    }
}
