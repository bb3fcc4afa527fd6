/*
 * Toggles an action button between two looks and two texts. Awake hides the second text. It wires
 * the click only if the family member selected in mission 2 has no actions yet; otherwise it
 * disables the Button component. Each click swaps the colour, which text is shown and which text
 * carries a selection tag.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectButton : MonoBehaviour
{
    private bool selected;
    private Image actionI;
    private Game game;

    void Awake()
    {
        game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
        selected = false;
        actionI = gameObject.GetComponent<Image>();
        // GetComponentsInChildren also returns disabled Text components, so indices 0 and 1 keep
        // pointing at the same texts after either one is turned off.
        actionI.GetComponentsInChildren<Text>()[1].enabled = false;
        if(game.getFamilyMember(game.getMission(2).getCurrentSelection()).getActions().Count > 0)
        {
            gameObject.GetComponent<Button>().enabled = false;
        }
        else
        {
            gameObject.GetComponent<Button>().onClick.AddListener(() => { Clicked(); });
        }     
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Clicked()
    {
        if (selected == false)
        {
            actionI.color = new Color(36f / 255f, 94f / 255f, 112f / 255f);
            actionI.GetComponentsInChildren<Text>()[0].enabled = false;
            actionI.GetComponentsInChildren<Text>()[1].enabled = true;
            actionI.GetComponentsInChildren<Text>()[0].tag = "Untagged";
            // The tags follow the visible text, so a search by tag finds whichever label is
            // showing.
            actionI.GetComponentsInChildren<Text>()[1].tag = "selectedI";
            selected = true;
        }
        else
        {
            actionI.color = new Color(158f / 255f, 196f / 255f, 213f / 255f);
            actionI.GetComponentsInChildren<Text>()[0].enabled = true;
            actionI.GetComponentsInChildren<Text>()[1].enabled = false;
            actionI.GetComponentsInChildren<Text>()[0].tag = "selectedC";
            actionI.GetComponentsInChildren<Text>()[1].tag = "Untagged";
            selected = false;
        }
    }

}
