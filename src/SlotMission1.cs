/*
 * Makes a slot take on the look of an item dropped into it. A slot tagged "slot_appliance" accepts
 * items tagged "appliance", and one tagged "slot_emotion" accepts items tagged "emotion". The
 * trigger callbacks remember the overlapping item. Once the item is released while still
 * overlapping, Update copies its sprite and text into the slot and its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlotMission1 : MonoBehaviour
{
    private Collider2D colli;
    private bool inSlot;
    private Text label;

    // Start is called before the first frame update
    void Start()
    {
        // Slots with other tags get no label and never record an item.
        if (gameObject.tag == "slot_appliance")
        {
            label = GameObject.Find("Label appliance").GetComponent<Text>();
        }else if (gameObject.tag == "slot_emotion")
        {
            label = GameObject.Find("Label emotion").GetComponent<Text>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        /////////////////////////////CAMBIO IMAGEN//////////////////////////////////
        if (colli != null)
        {
            // The item must carry DragTransform. The copy repeats every frame while the released
            // item stays in the slot.
            if (!colli.gameObject.GetComponent<DragTransform>().getDragging() && inSlot == true)
            {
                changeImage();
            }
        }
    }

    void OnTriggerEnter2D(Collider2D coll) 
    {
        if (gameObject.tag == "slot_appliance" && coll.gameObject.tag == "appliance")
        {
            colli = coll;
            inSlot = true;
        }
        else if (gameObject.tag == "slot_emotion" && coll.gameObject.tag == "emotion")
        {
            colli = coll;
            inSlot = true;
        } 
    }

    void OnTriggerExit2D(Collider2D coll)
    {
        // Only the slotted item's exit clears inSlot. colli is kept.
        if (coll == colli)
            inSlot = false;
    }

    void changeImage()
    {
        gameObject.GetComponent<Image>().sprite = colli.gameObject.GetComponent<Image>().sprite;
        label.text = colli.gameObject.GetComponentInChildren<Text>().text;
    }

}
