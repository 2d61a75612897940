/*
 * Slides and fades a panel in or out: progress moves toward 1 while active and toward 0 otherwise,
 * taking global.fadeTimeUI seconds for a full pass, and Set maps it to an offset and a CanvasGroup
 * alpha.
 */
using UnityEngine;

public class UISlideFade : MonoBehaviour
{
    [Header("UISlideFade")]
    public Vector2 moveAwayPos = new Vector2(1,0);
    public float progress = 1;
    public GameObject counter;
    [Header("Debug")]
    public bool active;
    public RectTransform rect;
    Vector2 startPos;
    void Awake()
    {
        rect = GetComponent<RectTransform>();
        startPos = rect.anchoredPosition;
        Set();
    }

    void Update()
    {
        if (counter != null)
        {
            // With a counter set, this panel shows exactly when the counter object is hidden.
            active = !counter.activeInHierarchy;
        }
        progress = Mathf.Clamp(progress +  (active ? 1 : -1) * Time.deltaTime / global.fadeTimeUI, 0, 1);
        Set();
    }

    public void Set()
    {
        // Example: moveAwayPos (1,0), width 200 and progress 0.5 give an x offset of -100 and
        // alpha 0.5; at progress 1 the panel sits at startPos.
        rect.anchoredPosition = startPos+new Vector2(moveAwayPos.x * (1 - progress) * -rect.sizeDelta.x, moveAwayPos.y * (1 - progress) * -rect.sizeDelta.y);
        rect.GetComponent<CanvasGroup>().alpha = progress;
    }
}
