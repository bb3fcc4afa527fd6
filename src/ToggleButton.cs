/*
 * Makes a button one of a panel's exclusive choices. A click clears the outline of the panel's
 * current button, outlines this one and hands it to PanelControl.setSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour
{
    private Button selected;
    private PanelControl panel;
    private Button ck;

    // Start is called before the first frame update
    void Start()
    {
        panel = GameObject.FindGameObjectWithTag("panel").GetComponent<PanelControl>();
        ck = gameObject.GetComponent<Button>();
        ck.onClick.AddListener(() => { Clicked(); });
    }

    public void Clicked()
    {
        // The panel must already hold a selection before the first click.
        selected = panel.getSelected();
        selected.GetComponent<Outline>().enabled = false;
        ck.GetComponent<Outline>().enabled = true;
        panel.setSelected(ck);
    }

}
