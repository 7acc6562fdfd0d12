/*
 * Holds static numeric helpers used by the byte buffer and the rest of the library: min and max,
 * clamping, half-open range tests, overlap and containment of 1-D intervals, lenient float
 * parsing, and small array and dictionary utilities. Every method is stateless. The interval
 * helpers build on IsBetween, which includes the left end, and on IsBetweenEndInclusive, which
 * includes the right end.
 */
using System;
using System.Collections.Generic;

namespace PixelLiner.PixelLinerLib
{
    public class MathUtil
    {
        public MathUtil() { }

        /** "50" 形式の、10進数を読み込む。  グローバルな Number 関数より、厳密な記法を強制する */
        public static float ParseFloatOr(string num, float isNaNdefault = 0.0f, bool emptyDefault = false)
        {
            // An empty string returns the default only when emptyDefault is true; otherwise it
            // falls through to float.Parse, which throws on "". Text that parses to NaN also
            // yields the default.
            if (num == "" && emptyDefault != false) return isNaNdefault;
            if (num == null) return isNaNdefault;
            float ret = float.Parse(num);
            return float.IsNaN(ret) ? isNaNdefault : ret;
        }

        public static readonly float PI = (float)Math.PI;
        public const float
            TAN_22_5 = 0.41421357f,     // tan(22.5°)
            TAN_67_5 = 2.4142137f       // tan(67.5°)
        ;

        /** num1<= x < num2 を確認 */
        public static bool IsBetween(int num1, int hensu, int num2)
        {
            // Half-open: num1 is included and num2 is excluded, so IsBetween(0, 10, 10) is false.
            return (num1 <= hensu && hensu < num2) ? true : false;
        }
        public static bool IsBetween(float num1, float hensu, float num2)
        {
            return (num1 <= hensu && hensu < num2) ? true : false;
        }
        /** num1 < x <= num2 を確認 */
        public static bool IsBetweenEndInclusive(float num1, float hensu, float num2)
        {
            // The left end is excluded and the right end is included, so IsBetweenEndInclusive(0,
            // 10, 10) is true.
            return (num1 < hensu && hensu <= num2) ? true : false;
        }

        /** 大きい方の数値を返す */
        public static float Max(float v1, float v2)
        {
            return (v1 < v2) ? v2 : v1;
        }
        /** 小さい方の数値を返す */
        public static float Min(float v1, float v2)
        {
            return (v1 > v2) ? v2 : v1;
        }
        /** 符号なしの、ulong で大きい方 */
        public static ulong Max(ulong v1, ulong v2)
        {
            return (v1 < v2) ? v2 : v1;
        }
        /** 大きい方の数値を返す */
        public static int Max(int v1, int v2)
        {
            return (v1 < v2) ? v2 : v1;
        }
        /** 小さい方の数値を返す */
        public static int Min(int v1, int v2)
        {
            return (v1 > v2) ? v2 : v1;
        }
        /** 絶対値を返す */
        public static float Abs(float v1)
        {
            return (v1 > 0) ? v1 : (-v1);
        }

        /** 0なら -1, それ以外は 1 で返す */
        public static int Sign(float num)
        {
            // Only zero maps to -1; negatives return 1, so Sign(-3f) is 1.
            return (num == 0) ? -1 : 1;
        }
        /** false==0ならば -1 ,true==1ならば 1 で返す */
        public static int Sign(bool num)
        {
            return !num ? -1 : 1;
        }
        /** 0ならば -1 ,それ以外は 1 で返す */
        public static int Sign(int num)
        {
            return (num == 0) ? -1 : 1;
        }

        /** MIN Num <= THE Num <= MAX Num の 範囲に収める */
        public static int Clamp(int minnum, int thenum, int maxnum)
        {
            // Clamp(0, 15, 10) gives Min(15, 10) = 10, then Max(0, 10) = 10. When minnum exceeds
            // maxnum, the result is minnum.
            return MathUtil.Max(minnum, MathUtil.Min(thenum, maxnum));
        }

        /** 範囲を占有しているか */
        public static bool isCovering(float l1, float r1, float l2, float r2, float expand = 0.0f)
        {
            float middle;
            // Widens the first range by `expand` on each side. A negative value shrinks it, but
            // never past the midpoint.
            if (expand != 0)
            {
                middle = (l1 + r1) / 2;
                l1 = MathUtil.Min(l1 - expand, middle);
                r1 = MathUtil.Max(r1 + expand, middle);
            }
            // Swaps so the first range is the longer one, then tests whether either end of the
            // shorter one falls inside it. For example, (0,10) against (5,20) swaps, and 10 lies
            // in (5,20], so the result is true.
            if (r1 - l1 < r2 - l2)
            {
                middle = l1;
                l1 = l2;
                l2 = middle;

                middle = r1;
                r1 = r2;
                r2 = middle;
            }
            return (IsBetween(l1, l2, r1) || IsBetweenEndInclusive(l1, r2, r1));
        }
        /** 範囲に含まれているかどうか */
        public static bool isContaining(float l1, float r1, float l2, float r2, float expand = 0.0f)
        {
            float middle;
            if (expand != 0)
            {
                middle = (l1 + r1) / 2;
                l1 = MathUtil.Min(l1 - expand, middle);
                r1 = MathUtil.Max(r1 + expand, middle);
            }
            // True only when the second range lies within the first: l2 is in [l1,r1) and r2 is in
            // (l1,r1]. For example, (0,10) contains (0,10).
            return (IsBetween(l1, l2, r1) && IsBetweenEndInclusive(l1, r2, r1));
        }

        /**
         * Aを切り取って返す
         * @param cnt 指定しないと、【最後】まで
         */
        public static T[] subtract<T>(T[] A, int src_index, int cnt)
        {
            // Copies cnt elements from src_index; Array.Copy throws when the range exceeds A.
            T[] ret = new T[cnt];
            Array.Copy(A, src_index, ret, 0, cnt);
            return ret;
        }
        public static T[] subtract<T>(T[] A, int src_index)
        {
            return MathUtil.subtract(A, src_index, A.Length - src_index);
        }


        /** 配列の要素を count 個前に詰め、末尾を null で埋める（null が続いたら打ち切り） */
        public static void shiftEmpty<T>(T[] A, int count = 1, int first = 0) where T : class
        {
            int length = A.Length;
            int null_position = length - count;
            int first_count = count + 1;

            // Moves each element from index first+count down by count, so the element at index
            // first is overwritten. For example, [a,b,c,d] with count 1 becomes [b,c,d,null].
            for (int i = count + first; i < length; i++)
            {
                T O = A[i];
                A[i - count] = O;
                // The (count+2)th null moved returns at once and skips the null fill below.
                if (O == null) if ((first_count--) <= 0) return;
            }
            for (int i = null_position; i < length; i++) A[i] = null;
        }

        /** 配列に加える */
        public static void pushA<T>(ref T[] A, T[] AItem)
        {
            int AItem_length = AItem.Length;
            int i = 0;
            // A null array becomes a new array holding AItem. Otherwise A is resized and appended
            // to, so the caller's reference is replaced.
            if (A == null)
            {
                A = new T[AItem_length];
            }
            else
            {
                i = A.Length;
                Array.Resize(ref A, i + AItem_length);
            }
            for (int j = 0; j < AItem_length; j++)
            {
                A[i + j] = AItem[j];
            }


        }

        /** キー配列を得る */
        public static T[] objKeys<T, T2>(Dictionary<T, T2> O)
        {
            // Keys come out in the dictionary's enumeration order.
            T[] ret = new T[O.Count];
            int i = 0;

            foreach (KeyValuePair<T, T2> Item in O)
            {
                ret[i++] = Item.Key;
            }
            return ret;
        }

    }

}
