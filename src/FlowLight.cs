/*
 * Moves one shared flow-light material across the images in turn, giving each one onceTime seconds
 * while a shader value ramps from 0 to 1. After each sweep returns to the first image it pauses
 * for period seconds. Disabling resets all progress.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 流光效果
/// </summary>
public class FlowLight : MonoBehaviour
{

    public float period =2.0f;
    public float onceTime = 2.0f;
    public Material flowMat;
    public Image[] Imgs;
    
    /// <summary>
    /// Index of the next image to receive flowMat, wrapped modulo Imgs.Length.
    /// </summary>
    private int index;
    private float periodTimer;
    private float schedule=0;
    private float onceTimer;
    private bool isFirst;
    // Use this for initialization

    void OnEnable()
    {
        onceTimer = onceTime;
    }
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        onceTimer += Time.deltaTime;
        if (onceTimer >= onceTime)
        {
            // At index 0, which starts every sweep including the first, nothing advances until
            // period seconds pass, e.g. 2.0 by default.
            if (index == 0)
            {
                periodTimer += Time.deltaTime;
                if (periodTimer >= period)
                {
                    periodTimer = 0;
                }
                else
                {
                    return;
                }
            }
            // Inactive images are skipped one per frame without resetting onceTimer.
            if(!Imgs[index].IsActive())
            {
                index++;
                index %= Imgs.Length;
                return;
            }

            SetFlowMatValue(index);
            index++;
            index %= Imgs.Length;

            onceTimer = 0;
        }
        // Ramps 0 to 1 over onceTime, then wraps.
        schedule += Time.deltaTime / onceTime;
        if (schedule >= 1)
        {
            schedule = 0;
        }
        flowMat.SetFloat("_Schedule", schedule);
    }
    void SetFlowMatValue(int index)
    {
        for (int i = 0; i < Imgs.Length; i++)
        {
            if (index == i)
            {
                Imgs[i].material = flowMat;
            }
            else
            {
                // Every other image gets no custom material, so only one shows the effect.
                Imgs[i].material = null;
            }
        }
    }
    void OnDisable()
    {
        isFirst = false;
        index = 0;
        periodTimer = 0;
        schedule = 0;
        onceTimer = onceTime;
        flowMat.SetFloat("_Schedule", 0);
    }
}
