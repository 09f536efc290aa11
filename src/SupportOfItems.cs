/*
 * Places the item targets that trail a car. FireTarget launches targets and lowers
 * backItemCounter. AdjustPositions then spaces out the targets that are left, according to that
 * counter. ResetTargets restores three targets at fixed offsets and the counter to 3, which
 * CanResetTargets allows only once no target holds anything.
 */
using UnityEngine;

public class SupportOfItems : MonoBehaviour {

    public Transform car;

    public ItemTarget[] targets;

    public int backItemCounter = 3;
    float fireSpeed = 4;

    float adjustSpeed = 0.5f;

    const float pos1_1 = 0.41f;
    const float pos1_2 = 0.5f;
    const float pos1_3 = 0.59f;
    const float pos2_1 = 0.45f;
    const float pos2_2 = 0.55f;

    void Start () {
        ResetTargets ();
    }

    // Lançar Target na última posição disponível.
    public void FireTarget (Item item) {
        // The counter drops even when no target qualifies to fire.
        backItemCounter--;
        // Searches from the highest index, so the last loaded, unfired target is launched first.
        for (int i = targets.Length - 1; i >= 0; i--) {
            if (targets[i].transform.childCount > 0 && !targets[i].fire) {
                targets[i].Fire (item, fireSpeed);
                return;
            }
        }
    }
    // Lançar Target na posição index
    public void FireTarget (int index, Item item) {
        // This overload does not change backItemCounter.
        targets[index].Fire (item, fireSpeed);
    }

    public void AdjustPositions () {
        switch (backItemCounter) {
            case 1:
                for (int i = 0; i < targets.Length; i++) {
                    if (targets[i].transform.childCount > 0 && !targets[i].fire) {
                        // With one target left, the first loaded, unfired target is centred at
                        // 0.5.
                        targets[i].AdjustPosition (pos1_2, adjustSpeed);
                        return;
                    }
                }
                break;
            case 2:
                // With two left, they are placed at 0.45 and then about 0.55, in index order.
                float resultPos = pos2_1;
                for (int i = 0; i < targets.Length; i++) {
                    if (targets[i].transform.childCount > 0 && !targets[i].fire) {
                        targets[i].AdjustPosition (resultPos, adjustSpeed);
                        resultPos += 0.1f;
                    }
                }
                break;
            default:
                break;
        }
    }

    public void ResetTargets () {
        backItemCounter = 3;
        // This needs at least three targets; any beyond index 2 are not reset.
        targets[0].ResetTarget (pos1_1);
        targets[1].ResetTarget (pos1_2);
        targets[2].ResetTarget (pos1_3);
    }

    /// <summary>
    /// Returns true when no target has a child, which includes an empty array.
    /// </summary>
    public bool CanResetTargets () {
        foreach (ItemTarget target in targets) {
            if (target.transform.childCount > 0) {
                return false;
            }
        }
        return true;
    }

}
