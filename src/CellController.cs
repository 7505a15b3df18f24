using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CellController : MonoBehaviour
{
    public bool boardCantBuild;
    public bool fence;
    public float cellMissChanceForMe;
    public float cellMissChanceForEnemy;
    public GameObject insideCharacter;
    public int id;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(Move());
    }

    // Update is called once per frame
    void Update()
    {
        if(insideCharacter!=null)
        {
            if (insideCharacter.GetComponent<CharController>().isMine == true)
            {
                if (cellMissChanceForMe > 0)
                {
                    if(!insideCharacter.GetComponent<CharController>().trap)
                    {
                        // Save the fighter's own dodge chance once, on the first frame a trap
                        // applies, so later frames do not overwrite it with the trap value. It is
                        // kept on the fighter, so that it goes with the fighter from cell to cell.
                        insideCharacter.GetComponent<CharController>().currMissChance = insideCharacter.GetComponent<CharController>().dodgeChance;
                        insideCharacter.GetComponent<CharController>().trap = true;
                    }

                    insideCharacter.GetComponent<CharController>().dodgeChance = cellMissChanceForMe;
                }
                else if (insideCharacter.GetComponent<CharController>().trap)
                {
                    // When the trap ends, or the fighter stands on a cell without one, the saved
                    // dodge chance is written back once.
                    insideCharacter.GetComponent<CharController>().trap = false;
                    insideCharacter.GetComponent<CharController>().dodgeChance = insideCharacter.GetComponent<CharController>().currMissChance;
                }
            }
            else
            {
                if (cellMissChanceForEnemy > 0)
                {
                    if (!insideCharacter.GetComponent<CharController>().trap)
                    {
                        insideCharacter.GetComponent<CharController>().currMissChance = insideCharacter.GetComponent<CharController>().dodgeChance;
                        insideCharacter.GetComponent<CharController>().trap = true;
                    }
                    insideCharacter.GetComponent<CharController>().dodgeChance = cellMissChanceForEnemy;
                }
                else if (insideCharacter.GetComponent<CharController>().trap)
                {
                    insideCharacter.GetComponent<CharController>().trap = false;
                    insideCharacter.GetComponent<CharController>().dodgeChance = insideCharacter.GetComponent<CharController>().currMissChance;
                }
            }
        }
    }

    IEnumerator Move()
    {
        // A random delay of 0.1 to 0.5 seconds makes squares land at different times instead of
        // all at once.
        yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
        while (transform.localPosition.y >0)
        {
            // Moves toward y = 0 at 30 units per second. MoveTowards never passes the target, so
            // the loop ends exactly at zero.
            transform.localPosition = Vector3.MoveTowards(transform.localPosition,new Vector3 (transform.localPosition.x ,0, transform.localPosition.z),Time.deltaTime * 30);
            yield return null;
        }
    }
}
