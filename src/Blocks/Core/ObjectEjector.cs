/*
 * Pools copies of sample objects, flies them from a start point to a target with DOTween, and
 * later flies them on to a collection point before returning them to their pools. Awake makes each
 * sample the first pooled instance of its own kind. GetInstance pops or clones an instance and
 * lists it as active, and the Eject overloads place or tween it and record it in objHeaps under
 * the target it was sent to. The Collect methods move active instances or whole piles, and
 * instances hidden by the time ejectDuration has elapsed go back to their pools; CleanUp resets
 * everything at once. Awake builds every list, so it must run before any other call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Blocks.Core
{
    public class ObjectEjector : MonoBehaviour
    {
        /// <summary>
        /// When set, each placed or tweened instance gets a random whole-degree rotation from 0 to
        /// 359 about the z axis.
        /// </summary>
        public bool allowRotate = false;

        /// <summary>
        /// Templates, one per kind; each is hidden in Awake and becomes the first pooled instance
        /// of its kind, and clones keep its parent, scale and rotation.
        /// </summary>
        public GameObject[] samples;

        /// <summary>
        /// Value of one instance of the sample at the same index; the amount-based Eject adds these
        /// up until they reach the requested amount.
        /// </summary>
        public int[] weights;
        /// <summary>
        /// Per sample, the hidden instances that are ready for reuse, taken from the end of the
        /// list.
        /// </summary>
        public List<GameObject>[] objPools;
        /// <summary>
        /// Per sample, the instances handed out and not yet returned; Collect, CleanAfterCollect
        /// and CleanUp move them back to objPools.
        /// </summary>
        public List<GameObject>[] objActives;

        /// <summary>
        /// Instances grouped by the target object they were ejected to, so that one pile, or all
        /// piles but one, can be collected.
        /// </summary>
        public Dictionary<GameObject, List<GameObject>> objHeaps;

        /// <summary>
        /// Rect size of each sample, or zero when the sample has no RectTransform; it keeps a
        /// scattered instance inside the target rect.
        /// </summary>
        private Vector2[] sampleSize;
        /// <summary>
        /// Number of instances the amount-based Eject may use when max is -1.
        /// </summary>
        public int defaultMax = 10;

        /// <summary>
        /// Time budget for an eject or collect sequence: staggered starts are spread over
        /// ejectDuration minus the move duration, and collection is finished off once ejectDuration
        /// has elapsed.
        /// </summary>
        public float ejectDuration;
        public Ease ejectEase;

        private bool initialized;

        private void Awake()
        {
            objPools = new List<GameObject>[samples.Length];
            objActives = new List<GameObject>[samples.Length];

            objHeaps = new Dictionary<GameObject, List<GameObject>>();

            sampleSize = new Vector2[samples.Length];

            for (int i = 0; i < samples.Length; i++)
            {
                var sample = samples[i];
                // The template itself is hidden and pooled, so the first request for this kind
                // reuses it instead of cloning.
                sample.SetActive(false);
                objPools[i] = new List<GameObject>();
                objActives[i] = new List<GameObject>();
                objPools[i].Add(sample);

                RectTransform st = sample.GetRectTransform();
                sampleSize[i] = st == null ? Vector2.zero : st.rect.size;
            }
        }

        /// <summary>
        /// Returns an active instance of sample index, or null when there are no samples. An
        /// out-of-range index, such as the default -1, is replaced by a random sample and written
        /// back through ref, so the caller can look up that sample's size.
        /// </summary>
        private GameObject GetInstance(ref int index)
        {
            if (samples.Length == 0)
            {
                return null;
            }
            List<GameObject> pool = null;
            if (index < 0 || index >= samples.Length)
            {
                index = Random.Range(0, samples.Length);
            }

            pool = objPools[index];


            GameObject go = null;

            if (pool.Count == 0)
            {
                // A clone is made only when the pool is empty; the world placement of the sample
                // is kept, and its local scale and rotation are copied afterwards.
                go = Instantiate(samples[index], samples[index].transform.parent, true);
                go.transform.localScale = samples[index].transform.localScale;
                go.transform.localRotation = samples[index].transform.localRotation;
            }
            else
            {
                // Pops from the end, so the most recently returned instance is reused first.
                go = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
            }

            go.SetActive(true);
            objActives[index].Add(go);

            return go;
        }

        /// <summary>
        /// Expresses target's position in this object's local space. For a RectTransform it adds
        /// the rect center offset and reports the rect size as range; otherwise the transform
        /// position is used and range stays zero. A null target gives the local origin with zero
        /// range.
        /// </summary>
        private void CalculLocalPosition(GameObject target, out Vector3 pos, out Vector2 range)
        {
            range = Vector2.zero;
            pos = Vector3.zero;
            if (target != null)
            {
                RectTransform tt = target.GetRectTransform();
                if (tt != null)
                {
                    pos = this.transform.InverseTransformPoint(tt.position);
                    pos += (Vector3)tt.rect.center;
                    range = tt.rect.size;
                }
                else
                {
                    pos = this.transform.InverseTransformPoint(target.transform.position);
                }

            }
        }


        /// <summary>
        /// With a zero range the exact point is returned. Otherwise each axis gets a random offset
        /// of up to half of the range minus the sample size, so the instance stays inside the
        /// target rect. For example, a 200 by 100 range and a 40 by 40 sample give x offsets in
        /// [-80, 80] and y offsets in [-30, 30].
        /// </summary>
        private Vector3 GetTargetPosition(Vector3 targetPos, Vector2 range, int index = -1)
        {
            if (range == Vector2.zero)
            {
                return targetPos;
            }

            float spaceFactor = Random.Range(-.5f, .5f);
            float spaceFactorY = Random.Range(-.5f, .5f);

            Vector2 sampleSize = index == -1 ? Vector2.zero : this.sampleSize[index];

            return targetPos + new Vector3((range.x - sampleSize.x) * spaceFactor, (range.y - sampleSize.y) * spaceFactorY, 0);
        }

        /// <summary>
        /// Count-based family: the argument order selects it, so (pos, target, 1f, 3) calls this
        /// overload with a duration and a count, while (pos, target, 5, 0.5f) calls the
        /// amount-based overload with an amount and a duration.
        /// </summary>
        public void Eject(Vector3 pos, GameObject target, float duration, int num = 1, int index = -1)
        {
            Vector3 targetPos = Vector3.zero;
            Vector2 range = Vector2.zero;
            CalculLocalPosition(target, out targetPos, out range);
            Eject(pos, targetPos, range, duration, num, index, target);
        }

        /// <summary>
        /// Both ends go through CalculLocalPosition, and only the target's range scatters the
        /// landing points.
        /// </summary>
        public void Eject(GameObject start, GameObject target, float duration, int num = 1, int index = -1)
        {
            Vector3 pos = Vector3.zero;
            Vector2 range = Vector2.zero;
            CalculLocalPosition(start, out pos, out range);

            Vector3 targetPos = Vector3.zero;
            Vector2 targetRange = Vector2.zero;
            CalculLocalPosition(target, out targetPos, out targetRange);
            Eject(pos, targetPos, targetRange, duration, num, index, target);
        }

        /// <summary>
        /// Hands out num instances of one sample, or of a random sample per instance when index is
        /// out of range, records them under targetObj and sends each one to a scattered point in
        /// the target area.
        /// </summary>
        private void Eject(Vector3 pos, Vector3 targetPos, Vector2 range, float duration, int num = 1, int index = -1, GameObject targetObj = null)
        {
            // Starts are staggered so that the last tween ends within ejectDuration: ejectDuration
            // 1, duration 0.4 and num 3 give a step of 0.2, with starts at 0, 0.2 and 0.4 and
            // everything done by 0.8. A duration longer than ejectDuration gives a step of 0, so
            // all instances start together.
            float delay = (ejectDuration - duration) / num;
            if (delay < 0)
                delay = 0;
            for (int i = 0; i < num; i++)
            {
                int foundIndex = index;
                // Copied on every iteration because GetInstance may overwrite it with a random
                // index, and the next instance must choose again.
                GameObject go = GetInstance(ref foundIndex);
                // Instances sent without a target object belong to no pile, so only the
                // share-based Collect and CleanUp reach them.
                if (targetObj != null)
                {
                    List<GameObject> heaps;
                    objHeaps.TryGetValue(targetObj, out heaps);
                    if (heaps == null)
                    {
                        heaps = new List<GameObject>();
                        objHeaps.Add(targetObj, heaps);
                    }
                    heaps.Add(go);
                }


                // A near-zero duration places the instance immediately, with no tween and no
                // delay.
                if (Mathf.Abs(duration) < 0.001F)
                {
                    go.transform.localPosition = GetTargetPosition(targetPos, range, foundIndex);

                    if (allowRotate)
                    {
                        go.transform.localRotation = Quaternion.AngleAxis(Random.Range(0, 360), new Vector3(0, 0, 1));
                    }
                }
                else
                {
                    // pos is assigned as a localPosition, which is relative to the samples'
                    // parent, while CalculLocalPosition measures in this object's space; the two
                    // agree when the samples sit directly under this object.
                    go.transform.localPosition = pos;

                    if (allowRotate)
                    {
                        go.transform.localRotation = Quaternion.AngleAxis(Random.Range(0, 360), new Vector3(0, 0, 1));
                    }
                    Tweener tween = go.transform.DOLocalMove(GetTargetPosition(targetPos, range, foundIndex), duration);
                    tween.SetEase(ejectEase);

                    if (delay > 0)
                        tween.SetDelay(delay * i);
                }
                // As the last sibling, the newest instance is drawn above earlier ones in UI
                // order.
                go.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Amount-based family: picks a mix of samples whose weights add up to amount, using at
        /// most max instances; only the target's range scatters the landing points.
        /// </summary>
        public void Eject(GameObject start, GameObject target, int amount, float duration, int max = -1)
        {
            Vector3 pos = Vector3.zero;
            Vector2 range = Vector2.zero;
            CalculLocalPosition(start, out pos, out range);

            Vector3 targetPos = Vector3.zero;
            Vector2 targetRange = Vector2.zero;
            CalculLocalPosition(target, out targetPos, out targetRange);
            Eject(pos, targetPos, targetRange, amount, duration, max, target);
        }

        /// <summary>
        /// pos is taken as already in local space, like the pos of the count-based overload.
        /// </summary>
        public void Eject(Vector3 pos, GameObject target, int amount, float duration, int max = -1)
        {
            Vector3 targetPos = Vector3.zero;
            Vector2 range = Vector2.zero;
            CalculLocalPosition(target, out targetPos, out range);
            Eject(pos, targetPos, range, amount, duration, max, target);
        }

        /// <summary>
        /// Draws sample kinds at random, favouring the one whose weight is nearest the average
        /// value per instance, and stops when the drawn weights reach amount or when max instances
        /// have been drawn.
        /// </summary>
        private void Eject(Vector3 pos, Vector3 targetPos, Vector2 range, int amount, float duration, int max = -1, GameObject targetObj = null)
        {
            if (samples.Length == 0)
            {
                return;
            }
            // After this default, max must be nonzero, because amount is divided by it.
            if (max == -1)
            {
                max = defaultMax;
            }

            List<int> columns = new List<int>();

            // sum is the average value each instance must carry, rounded down: amount 60 with max
            // 10 gives 6.
            int sum = (amount / max);
            int index = -1;
            // Scanning from the top, ascending weights give the largest weight not above sum, and
            // the midpoint to the next weight decides between the two. With weights 1, 5 and 10,
            // sum 6 stops at 5, whose midpoint with 10 is 7.5, so index stays 1, while sum 8 picks
            // index 2. A match at the first or the last weight is taken without a midpoint test.
            for (int i = weights.Length - 1; i >= 0; i--)
            {
                if (sum >= weights[i])
                {
                    if (i == weights.Length - 1 || i == 0)
                    {
                        index = i;
                        break;
                    }
                    float mid = 0.5f * (weights[i] + weights[i + 1]);
                    index = sum >= mid ? i + 1 : i;
                    break;
                }
            }

            // The chosen index gets 2^max, and a neighbour at distance d gets 2^(max-d), with
            // heavier neighbours counted only if amount reaches their weight. With max 10 and
            // index 1 of three weights, the shares are 512, 1024 and 512. If sum is below every
            // weight, only the first sample gets a share.
            int[] mags = new int[weights.Length];
            if (index == -1)
            {
                mags[0] = 1;

            }
            else
            {
                mags[index] = (int)Mathf.Pow(2, max);
                for (int i = 1; i <= weights.Length; i++)
                {
                    int l = index - i;
                    int r = index + i;
                    if (l >= 0 && l < mags.Length)
                    {
                        mags[l] = (int)Mathf.Pow(2, max - i);
                    }
                    if (r >= 0 && r < mags.Length && (amount >= weights[r]))
                    {
                        mags[r] = (int)Mathf.Pow(2, max - i);
                    }
                }
            }

            //计算概率区间
            int level = 0;
            // Running totals turn the shares into stacked intervals, so 512, 1024 and 512 become
            // 512, 1536 and 2048.
            for (int i = 0; i < mags.Length; i++)
            {
                mags[i] += level;
                level = mags[i];
            }
            int real = 0;
            for (int j = 0; j < max; j++)
            {
                // The int overload draws area from 0 up to the total, excluding the total. The
                // highest bound not above area is found and the next index is taken, so 0 to 511
                // picks sample 0, 512 to 1535 picks 1 and 1536 to 2047 picks 2, which is 25%, 50%
                // and 25%.
                int area = UnityEngine.Random.Range(0, mags[mags.Length - 1]);
                int l = -1;
                for (int i = mags.Length - 1; i >= 0; i--)
                {
                    if (area >= mags[i])
                    {
                        l = i;
                        break;
                    }
                }

                l++;
                // Keeps l a valid weights index; weights and samples share indexes, so l also
                // names the sample to hand out.
                l = Mathf.Min(l, weights.Length - 1);
                columns.Add(l);
                // Drawing may stop before max instances once amount is reached; after max draws
                // the total can still fall short of amount.
                real += weights[l];
                if (real >= amount)
                {
                    break;
                }
            }

            // Uses the same staggering as the count-based Eject, spread over the number of
            // instances actually drawn.
            float delay = (ejectDuration - duration) / columns.Count;
            if (delay < 0)
                delay = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                int idx = columns[i];
                GameObject go = GetInstance(ref idx);
                if (targetObj != null)
                {
                    List<GameObject> heaps;
                    objHeaps.TryGetValue(targetObj, out heaps);
                    if (heaps == null)
                    {
                        heaps = new List<GameObject>();
                        objHeaps.Add(targetObj, heaps);
                    }
                    heaps.Add(go);
                }

                if (Mathf.Abs(duration) < 0.001F)
                {
                    go.transform.localPosition = GetTargetPosition(targetPos, range, idx);

                    if (allowRotate)
                    {
                        go.transform.localRotation = Quaternion.AngleAxis(Random.Range(0, 360), new Vector3(0, 0, 1));
                    }
                }
                else
                {
                    go.transform.localPosition = pos;


                    if (allowRotate)
                    {
                        go.transform.localRotation = Quaternion.AngleAxis(Random.Range(0, 360), new Vector3(0, 0, 1));
                    }

                    Tweener tween = go.transform.DOLocalMove(GetTargetPosition(targetPos, range, idx), duration);
                    tween.SetEase(ejectEase);
                    if (delay > 0)
                        tween.SetDelay(delay * i);
                }
                go.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Flies the given share of all active icons to target, then disables them and returns
        /// them to the pool on arrival.
        /// </summary>
        public void Collect(GameObject target, float duration, float percent = 1f)
        {
            Vector3 targetPos = Vector3.zero;
            Vector2 range = Vector2.zero;
            CalculLocalPosition(target, out targetPos, out range);
            // Only the center point is passed on and the target's range is dropped, so every
            // collected icon converges on one spot.
            Collect(targetPos, duration, percent);
        }

        /// <summary>
        /// Selects only the pile sent to fixation: dictionary keys are unique, so the loop keeps at
        /// most that one key, and nothing moves when fixation has no pile.
        /// </summary>
        public void CollectFixation(GameObject target, float duration, GameObject fixation, float percent = 1f)
        {
            List<GameObject> heaps = new List<GameObject>();
            foreach (var cache in objHeaps)
            {
                if (cache.Key == fixation)
                {
                    heaps.Add(cache.Key);
                }
            }
            Vector3 targetPos = Vector3.zero;
            Vector2 range = Vector2.zero;
            CalculLocalPosition(target, out targetPos, out range);
            Collect(targetPos, duration, percent, heaps.ToArray());
        }

        /// <summary>
        /// Selects the same single pile as CollectFixation and collects it the same way.
        /// </summary>
        public void CollectArea(GameObject target, float duration, GameObject fixation, float percent = 1f)
        {
            List<GameObject> heaps = new List<GameObject>();
            foreach (var cache in objHeaps)
            {
                if (cache.Key == fixation)
                {
                    heaps.Add(cache.Key);
                }
            }
            Vector3 targetPos = Vector3.zero;
            Vector2 range = Vector2.zero;
            CalculLocalPosition(target, out targetPos, out range);
            Collect(targetPos, duration, percent, heaps.ToArray());
        }

        /// <summary>
        /// Collects every pile except the one sent to exclude; instances ejected without a target
        /// are in no pile and stay where they are.
        /// </summary>
        public void CollectExclude(GameObject target, float duration, GameObject exclude, float percent = 1f)
        {
            List<GameObject> heaps = new List<GameObject>();
            foreach (var cache in objHeaps)
            {
                if (cache.Key != exclude)
                {
                    heaps.Add(cache.Key);
                }
            }

            Vector3 targetPos = Vector3.zero;
            Vector2 range = Vector2.zero;
            CalculLocalPosition(target, out targetPos, out range);
            Collect(targetPos, duration, percent, heaps.ToArray());
        }

        /// <summary>
        /// Moves the newest instances of each sample first, walking the samples in index order, and
        /// removes them from the active lists at once so a later call cannot pick them again.
        /// </summary>
        private void Collect(Vector3 pos, float duration, float percent = 1f)
        {
            int activeAmount = 0;
            for (int i = 0; i < objActives.Length; i++)
            {
                activeAmount += objActives[i].Count;
            }
            // Floors the share, and exactly that many icons move: with percent 0.5 and 10 active, 5
            // move.
            int expect = Mathf.FloorToInt(percent * activeAmount);
            int fact = 0;

            // Each tween waits a random delay below ejectDuration minus duration, so with a
            // duration of at most ejectDuration it ends within ejectDuration.
            float delay = ejectDuration - duration;
            for (int j = 0; j < objActives.Length; j++)
            {
                for (int i = objActives[j].Count - 1; i >= 0; i--)
                {
                    // fact keeps counting after the quota is met, and the skipped instances stay
                    // active where they are.
                    if (fact++ >= expect)
                    {
                        continue;
                    }
                    // obj and pool are declared inside the loop, so each completion callback
                    // captures its own instance and pool.
                    GameObject obj = objActives[j][i];
                    List<GameObject> pool = objPools[j];

                    Tweener tween = obj.transform.DOLocalMove(pos, duration);
                    tween.SetDelay(Random.Range(0, delay));
                    // On arrival the icon goes back to its pool and leaves the pile it landed on.
                    tween.OnComplete(() =>
                    {
                        obj.SetActive(false);
                        pool.Add(obj);
                        foreach (var heap in objHeaps.Values)
                        {
                            heap.Remove(obj);
                        }
                    });
                    objActives[j].RemoveAt(i);
                }
            }
            // Once ejectDuration has elapsed, pools any instance that was hidden while still
            // listed as active.
            StartCoroutine(WaitForDisable(ejectDuration, CleanAfterCollect));
        }

        /// <summary>
        /// Collects whole piles: every interval-th icon, counted across all the listed piles, flies
        /// to pos. After ejectDuration every icon in those piles is hidden, whether it moved or
        /// not, and the piles are dropped.
        /// </summary>
        private void Collect(Vector3 pos, float duration, float percent, params GameObject[] heaps)
        {

            // interval sets how often an icon is picked: percent 1 picks every icon, 0.5 every
            // second one, and 0.3 every third one because 1 / 0.3 floors to 3. percent must stay
            // in (0, 1], since the modulo below divides by interval.
            int interval = Mathf.FloorToInt(1.0f / percent);
            int fact = 0;

            float delay = ejectDuration - duration;

            for (int j = 0; j < heaps.Length; j++)
            {
                var target = heaps[j];
                List<GameObject> objComps;
                if (objHeaps.TryGetValue(target, out objComps))
                {
                    for (int i = 0; i < objComps.Count; i++)
                    {
                        if (fact++ % interval != 0)
                        {
                            continue;
                        }
                        Tweener tween = objComps[i].transform.DOLocalMove(pos, duration);
                        tween.SetDelay(Random.Range(0, delay));
                    }
                }
            }

            // Hiding happens here rather than in tween callbacks. The icons stay in objActives
            // until CleanAfterCollect moves the now hidden ones to their pools.
            StartCoroutine(WaitForDisable(ejectDuration, () =>
            {
                for (int j = 0; j < heaps.Length; j++)
                {
                    var target = heaps[j];
                    List<GameObject> objComps;
                    if (objHeaps.TryGetValue(target, out objComps))
                    {
                        for (int i = 0; i < objComps.Count; i++)
                        {
                            objComps[i].SetActive(false);
                        }
                        objHeaps.Remove(target);
                    }
                }
                CleanAfterCollect();
            }));
        }

        /// <summary>
        /// Runs action after delay seconds of scaled time; the coroutine belongs to this component,
        /// so disabling its GameObject before then drops the action.
        /// </summary>
        IEnumerator WaitForDisable(float delay, System.Action action)
        {
            yield return new WaitForSeconds(delay);
            action();
        }

        /// <summary>
        /// Returns every instance that is hidden but still listed as active to its pool; iterating
        /// backwards keeps RemoveAt from skipping entries.
        /// </summary>
        private void CleanAfterCollect()
        {
            for (int j = 0; j < objActives.Length; j++)
            {
                for (int i = objActives[j].Count - 1; i >= 0; i--)
                {
                    var obj = objActives[j][i];
                    if (!obj.activeSelf)
                    {
                        objActives[j].RemoveAt(i);
                        objPools[j].Add(obj);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Hides every active instance, returns them all to their pools and forgets every pile in
        /// one call.
        /// </summary>
        public void CleanUp()
        {
            for (int i = 0; i < objActives.Length; i++)
            {
                List<GameObject> actives = objActives[i];
                if (actives == null)
                {
                    return;
                }
                for (int j = 0; j < actives.Count; j++)
                {
                    actives[j].SetActive(false);
                }
            }


            // Puts every instance back in the pool and forgets the piles.
            for (int i = 0; i < objActives.Length; i++)
            {
                objPools[i].AddRange(objActives[i]);
                objActives[i].Clear();
            }
            objHeaps.Clear();
        }

    }
}
