using UnityEngine;
using UnityEngine.UI;

public class HpBarController : MonoBehaviour
{
    public CharController target;
    public Image fill;

    void Update()
    {
        // The bar follows the target's pivot on screen and shows the share of health left.
        if (target)
        {
            transform.position = Camera.main.WorldToScreenPoint(target.hpBarPivot.position);
            fill.fillAmount = target.currHp / target.hp;
        }
    }
}
