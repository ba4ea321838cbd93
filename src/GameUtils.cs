/*
 * Static helpers for a Unity game that share no state. Two deep-copy routines round-trip an object
 * through in-memory XML or binary serialization. Two text helpers remove a UI Text after a delay
 * or after a rise tween. An in-place int quicksort uses Partition, which picks a median-of-three
 * pivot. The remaining helpers shuffle a List in place, rescale a Texture2D on the CPU with one of
 * three filters, and return a Unix millisecond timestamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public static class GameUtils{
    
    
    /// <summary>
    /// 深拷贝方法
    /// </summary>
    public static T DeepCopy<T>(T obj)
    {
        // XmlSerializer only carries public read/write fields and properties, and T needs a public
        // parameterless constructor, so private state is lost in the copy.
        using (var RamStream = new MemoryStream())
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            xmlSerializer.Serialize(RamStream, obj);
            // The stream is rewound so Deserialize reads from the start and not from the end the
            // writer left it at.
            RamStream.Position = 0;
            var retval = xmlSerializer.Deserialize(RamStream);
            RamStream.Close();
            return (T) retval;
        }
    }

    public static T DeepClone<T>(this T obj)
    {
        using (Stream objectStream = new MemoryStream())
        {
            // BinaryFormatter copies private fields too, but every type in the object graph must
            // be marked [Serializable] or Serialize throws.
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(objectStream, obj);
            objectStream.Seek(0, SeekOrigin.Begin);
            return (T)formatter.Deserialize(objectStream);
        }
    }

    private static IEnumerator DestroyTip(Text txt, float duration=2) {
        yield return new WaitForSeconds(duration);
        // Unity's overloaded null check is also true for an object destroyed during the wait, so
        // Destroy is skipped for it.
        if (txt!=null) {
            UnityEngine.Object.Destroy(txt.gameObject);
        }
    }

    public static void FlyTo(this Text text, float duration=2) {
        var rt = text.rectTransform;
        // Both targets use the y read once here, so the text rises 50 units in 0.5 s, holds for
        // duration - 1 s, then rises to 100 above the start; with duration 2 this lasts 2 s, and
        // the object is destroyed after the second move.
        DOTween.Sequence().Append(rt.DOMoveY(rt.position.y + 50, 0.5f)).
            AppendInterval(duration - 1).Append(rt.DOMoveY(rt.position.y + 100, 0.5f)
                .OnComplete((() => UnityEngine.Object.Destroy(rt.gameObject))));
    }
    
    /// <summary>
    /// BetterList -> Partition 方法
    /// </summary>
    private static int Partition(int[] arr, int low, int high)
    {
        // An empty array or a range with at most one element returns 0.
        if (arr.Length == 0 || low >= high) return 0;
        // Two elements are ordered directly, e.g. [5,3] becomes [3,5], and low is returned so the
        // recursive calls get ranges of at most one element.
        if (high - low == 1)
        {
            if (arr[low] > arr[high])
            {
                int tmp = arr[low];
                arr[low] = arr[high];
                arr[high] = tmp;
            }
            return low;
        }
        int pivotKey =0;
        // 采用三数取中法选择枢纽
        int mid = low + (int) ((high - low) * 0.5f);
        int a = arr[low], b = arr[mid], c = arr[high];
        int max = Mathf.Max(a, b, c),
            min = Mathf.Min(a, b, c);
        // The median is the sum minus the max and the min, e.g. 7,2,9 gives 18 - 9 - 2 = 7.
        pivotKey = a + b + c - max - min;
        arr[high] = max;
        arr[mid] = min;
        // The max goes to high and the min to mid, and the median sits at low, whose slot becomes
        // the first hole.
        arr[low] = pivotKey;

        // Each pass moves the first element below the pivot found from the right into the hole at
        // low, then the first element above it found from the left into the hole at high. For
        // [7,2,9] this ends with low = 1.
        while (high > low)
        {
            while (arr[high] >= pivotKey && high > low) --high;
            arr[low] = arr[high];
            while (arr[low] <= pivotKey && high > low) ++low;
            arr[high] = arr[low];
        }
        // The pivot fills the last hole, so smaller-or-equal values lie left of it and
        // greater-or-equal values right; [7,2,9] becomes [2,7,9] and 1 is returned.
        arr[low] = pivotKey;
        return low;
    }

    /// <summary>
    /// 对 int 数组进行快速排序
   /// </summary>
    public static void QuickSort(int[] arr, int low, int high)
    {
        // low and high are inclusive indexes, so a whole array is sorted with (arr, 0, arr.Length
        // - 1).
        if (low < high)
        {
            int pivot = GameUtils.Partition(arr, low, high);
            GameUtils.QuickSort(arr, low, pivot - 1);
            GameUtils.QuickSort(arr,pivot + 1, high);
        }
    }
    /// <summary>
    /// 对数组进行快速洗牌,可指定数组下标轧制
    /// </summary>
    /// <param name="arr">目标数组</param>
    /// <param name="isPortion">是否对数组局部进行轧制 true 是 false 否</param>
    /// <param name="low">默认为0</param>
    /// <param name="high">默认为0</param>
    public static List<T> QuickRandom<T>(List<T> arr, bool isPortion = false, int low = 0, int high = 0) {
        if (arr.Count <= 0) return arr;
        // No copy is made: newList is the same list the caller passed.
        var newList = arr;
        int fromIndex = 0;
        int toIndex = newList.Count;
        if (isPortion) {
            fromIndex = low;
            // Here high is exclusive, so only indexes low..high-1 are shuffled, and with the
            // default high of 0 nothing moves.
            toIndex = high;
        }
        T temp;
        int temp_index = 0;
        System.Random rand = new System.Random();
        // The loop stops before the last slot, which could only swap with itself.
        for (int i = fromIndex; i <toIndex- 1; i++)
        {
            temp = newList[i];
            // Each slot swaps with an index in i..toIndex-1, itself included. The
            // list passed in is changed in place and also returned.
            temp_index = rand.Next(i, toIndex);
            newList[i] = newList[temp_index];
            newList[temp_index] = temp;
        }
        return newList;
    }
    /// <summary>
    /// 处理贴图缩放的时候产生的颜色偏差
    /// </summary>
    public static Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, float pScale)
    {
        int i;
        //*** Get All the source pixels
        Color[] aSourceColor = pSource.GetPixels(0);
 
        // GetPixels returns mip level 0 as a flat row-major array, and Unity requires the source
        // texture to be readable.
        Vector2 vSourceSize = new Vector2(pSource.width, pSource.height);
 
        //*** Calculate New Size
        float xWidth = Mathf.RoundToInt((pSource.width) * pScale);
        float xHeight = Mathf.RoundToInt((pSource.height) * pScale);
        Texture2D result = new Texture2D((int)xWidth, (int)xHeight, TextureFormat.RGBA32, false);
        //*** Make New
        int xLength = (int)xWidth * (int)xHeight;
        Color[] rColors = new Color[xLength];
        // This is how many source pixels each result pixel covers, e.g. 100x60 at scale 0.5 gives
        // a 50x30 result and (2,2).
        Vector2 vSize = new Vector2(vSourceSize.x / xWidth, vSourceSize.y / xHeight);
        //*** Loop through each pixel in the scaled image
        Vector2 vCalc = new Vector2();
        for (i = 0; i < xLength; i++)
        {
            //*** Figure out the x / y from 1d array
            float x = i % xWidth;
            // The flat index splits into x and y, e.g. i = 53 in a width of 50 gives x 3 and y 1,
            // which maps to source (6,2).
            float y = Mathf.Floor(i / xWidth);
            vCalc.x = (x / xWidth) * vSourceSize.x;
            vCalc.y = (y / xHeight) * vSourceSize.y;
            //*** Switch for pixel mode.    
            if (pFilterMode == ImageFilterMode.Nearest)
            {
                //*** Nearest
                vCalc.x = Mathf.Min(Mathf.Round(vCalc.x), vSourceSize.x - 1);
                // Rounding can reach the source width or height, so both are clamped to the last
                // column and row to keep the index in range.
                vCalc.y = Mathf.Min(Mathf.Round(vCalc.y), vSourceSize.y - 1);
                int xPixel = (int)((vCalc.y * vSourceSize.x) + vCalc.x);
                rColors[i] = aSourceColor[xPixel];
 
            }
            else if (pFilterMode == ImageFilterMode.Biliner)
            {
                //*** Biliner
                vCalc.x = Mathf.Min(vCalc.x, vSourceSize.x - 1);
                vCalc.y = Mathf.Min(vCalc.y, vSourceSize.y - 1);
                // Once clamped, Ceil stays within the texture. On a whole coordinate, floor and
                // ceil match and the fraction is 0, so the source pixel is copied unchanged.
                float fraction_x = vCalc.x - Mathf.Floor(vCalc.x);
                float fraction_y = vCalc.y - Mathf.Floor(vCalc.y);
                int pX = (int)((Mathf.Floor(vCalc.y) * vSourceSize.x) + Mathf.Floor(vCalc.x));
                int pX1 = (int)((Mathf.Floor(vCalc.y) * vSourceSize.x) + Mathf.Ceil(vCalc.x));
                int pX2 = (int)((Mathf.Ceil(vCalc.y) * vSourceSize.x) + Mathf.Floor(vCalc.x));
                int pX3 = (int)((Mathf.Ceil(vCalc.y) * vSourceSize.x) + Mathf.Ceil(vCalc.x));
                Color color1 = Color.Lerp(aSourceColor[pX], aSourceColor[pX1], fraction_x);
                Color color2 = Color.Lerp(aSourceColor[pX2], aSourceColor[pX3], fraction_x);
                rColors[i] = Color.Lerp(color1, color2, fraction_y);
 
            }
            else if (pFilterMode == ImageFilterMode.Average)
            {
                //*** Average
                var xX = (int)Mathf.Max(Mathf.Floor(vCalc.x - (vSize.x * 0.5f)), 0);
                var xXTo = (int)Mathf.Min(Mathf.Ceil(vCalc.x + (vSize.x * 0.5f)), vSourceSize.x);
                var xY = (int)Mathf.Max(Mathf.Floor(vCalc.y - (vSize.y * 0.5f)), 0);
                var xYTo = (int)Mathf.Min(Mathf.Ceil(vCalc.y + (vSize.y * 0.5f)), vSourceSize.y);
                Color color= new Color();
                float xColorCount = 0;
 
                for (int py = xY; py < xYTo; py++)
                {
                    for (int px = xX; px < xXTo; px++)
                    {
                        color += (aSourceColor[(int)((py * vSourceSize.x) + px)]);
                        xColorCount++;
                    }
                }
                rColors[i] = color / xColorCount;
            }
 
        }
        //*** Set Pixels
        result.SetPixels(rColors);
        // Apply uploads the new pixels to the GPU; without it SetPixels does not show when
        // rendered.
        result.Apply();
        return result;
    }
    
    public enum ImageFilterMode : int {
        Nearest = 0, 
        Biliner = 1, 
        Average = 2
    }


    /// <summary>
    /// 获取毫秒级时间戳
    /// </summary>
    public static long GetTimeStamp()
    {
        // Both times are in UTC, so the difference gives milliseconds since the epoch.
        TimeSpan ts = DateTime.UtcNow - DateTime.UnixEpoch;
        // The cast drops any fraction of a millisecond.
        return (long)ts.TotalMilliseconds;
    }
}
