/*
 * Stack of open UI panels kept on the shared instance: each layer adds itself when enabled, and
 * the last entry is removed when one is disabled. NavigateLayers runs once per fixed step and
 * closes the top layer on Escape, then ignores input for ten calls.
 */
using System.Collections.Generic;
using UnityEngine;

public class UILayer : MonoBehaviour
{
    public static UILayer instance;

    [Header("Debug")]
    public List<UILayer> layers;
    /// <summary>
    /// Cooldown counted in NavigateLayers calls: while it is above 0, each call only decrements it,
    /// so a value of 10 blocks the next ten.
    /// </summary>
    public int ignorInput = 0;
    public bool ignorNavigation = false;
    [SerializeField]
    protected bool keep = false;

    void OnEnable()
    {
        instance.layers.Add(this);
    }

    void OnDisable()
    {
        instance.layers.RemoveAt(instance.layers.Count - 1);
    }

    public static void NavigateLayers()
    {
        if (instance.ignorNavigation)
        {
            return;
        }
        if (instance.ignorInput == 0)
        {
            if (Input.GetKeyDown(KeyCode.Escape) && instance.layers.Count > 0)
            {
                instance.layers[instance.layers.Count - 1].Navigate();
                instance.ignorInput = 10;
            }
        }
        else
        {
            instance.ignorInput--;
        }
    }

    public virtual void Navigate()
    {
        gameObject.SetActive(false);
        Stats.de_soundUI();
    }
}
