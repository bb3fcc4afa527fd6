/*
 * Drives the mission 3 slots and the trash. When a released "appliance" item sits over a slot that
 * has a Text child, the slot is filled; it then becomes draggable, is tagged "image" and stops
 * this script. A filled slot entering the trash gets the trash's transparent sprite and is tagged
 * "Untagged". On drop, DragTransform.reset uses that tag to turn it back into an empty slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlotMission3 : MonoBehaviour
{
    private Collider2D colli;
    private bool inSlot;
    private Sprite transparent;

    // Start is called before the first frame update
    void Start()
    {
        if (gameObject.tag == "trash")
        {
            // The trash's third Image holds the sprite used to blank filled slots.
            transparent = gameObject.GetComponentsInChildren<Image>()[2].sprite;
        }
    }

    // Update is called once per frame
    void Update()
    {
        /////////////////////////////CAMBIO IMAGEN//////////////////////////////////
        if (colli != null)
        {
            if (colli.gameObject.tag == "appliance")
            {
                if (!colli.gameObject.GetComponent<DragTransform>().getDragging() && inSlot == true)
                {
                    changeImage();
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // Filled slots are never recorded as candidates. Only recorded colliders tagged
        // "appliance" are acted on in Update.
        if (coll.gameObject.tag == "image")
        {
            if (gameObject.tag == "trash") {
                coll.gameObject.GetComponent<Image>().sprite = transparent;
                coll.gameObject.tag = "Untagged";
            }
        }
        else
        {
            colli = coll;
            inSlot = true;
        }
    }


    void OnTriggerExit2D(Collider2D coll)
    {
        if (coll == colli)
            inSlot = false;
    }

    void changeImage()
    {
        // Objects without a Text child are never filled.
        if (gameObject.GetComponentInChildren<Text>() != null)
        {
            gameObject.GetComponent<Image>().sprite = colli.gameObject.GetComponent<Image>().sprite;
            gameObject.GetComponentInChildren<Text>().text = colli.gameObject.GetComponentInChildren<Text>().text;
            // Index 1 is the placeholder image that DragTransform.reset shows again.
            gameObject.GetComponentsInChildren<Image>()[1].enabled = false;
            gameObject.GetComponent<DragTransform>().enabled = true;
            gameObject.GetComponent<DragTransform>().setTriggerEnabled(true);
            enabled = false;
            gameObject.tag = "image";
        }
    }
}
