/*
 * Makes a UI element draggable through its EventTrigger. begin saves the start position and
 * parent. move re-parents the element to the "canvas"-tagged object and follows the mouse. reset
 * puts it back. If the element has been re-tagged "Untagged" by the time it is dropped, reset also
 * turns it back into an empty slot: it shows the second Image, enables SlotMission3 and disables
 * dragging, which is the reverse of SlotMission3.changeImage.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragTransform : MonoBehaviour
{
    private Vector2 startPos;
    private Transform startParent;
    private bool dragging;
    private EventTrigger trigger;

    void Awake() //The trigger events (begin, drag & reset) are configures
    {
        dragging = false;
        // Needs an EventTrigger on the same object. The three entries below are added to its
        // existing list.
        trigger = GetComponent<EventTrigger>();

        EventTrigger.Entry beginDrag = new EventTrigger.Entry();
        beginDrag.eventID = EventTriggerType.BeginDrag;
        beginDrag.callback.AddListener((data) => { begin(); });

        EventTrigger.Entry drag = new EventTrigger.Entry();
        drag.eventID = EventTriggerType.Drag;
        drag.callback.AddListener((data) => { move(); });

        EventTrigger.Entry stopDrag = new EventTrigger.Entry();
        stopDrag.eventID = EventTriggerType.EndDrag;
        stopDrag.callback.AddListener((data) => { reset(); });

        trigger.triggers.Add(drag);
        trigger.triggers.Add(stopDrag);
        trigger.triggers.Add(beginDrag);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void begin()
    {
        dragging = true;
        startPos = gameObject.transform.position;
        startParent = gameObject.transform.parent;
        // Turning off raycast blocking lets pointer events reach the slots under the element while
        // it is being dragged.
        gameObject.GetComponentInParent<CanvasGroup>().blocksRaycasts = false;
    }

    public void move()
    {
        gameObject.transform.SetParent(GameObject.FindGameObjectWithTag("canvas").transform);
        gameObject.transform.position = Input.mousePosition;
    }

    public void reset()
    {
        dragging = false;
        gameObject.transform.SetParent(startParent);
        gameObject.GetComponentInParent<CanvasGroup>().blocksRaycasts = true;
        gameObject.transform.position = startPos;
        // SlotMission3 sets this tag when a filled slot enters the trash, so dropping it there
        // empties the slot.
        if (gameObject.tag == "Untagged")
        {
            gameObject.GetComponentsInChildren<Image>()[1].enabled = true;
            gameObject.GetComponent<SlotMission3>().enabled = true;
            enabled = false;
            trigger.enabled = false;
        }
    }

    public bool getDragging()
    {
        return dragging;
    }

    public void setTriggerEnabled(bool t)
    {
        trigger.enabled = t;
    }
}
