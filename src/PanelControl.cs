/*
 * Holds the currently outlined button of a choice panel. setSelected outlines the new button and
 * passes its Image and name to the AvatarScreen on the "canvas" object. ToggleButton uses
 * getSelected to clear the old outline.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelControl : MonoBehaviour
{
    private Button selected;
    private AvatarScreen canvas;

    // Start is called before the first frame update
    void Start()
    {
        canvas = GameObject.FindGameObjectWithTag("canvas").GetComponent<AvatarScreen>();
    }

    public void setSelected(Button ck)
    {
        selected = ck;
        selected.GetComponent<Outline>().enabled = true;
        canvas.setImage(selected.GetComponent<Image>(), selected.name);
    }

    public Button getSelected()
    {
        return selected;
    }

}
