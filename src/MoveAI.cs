/*
 * Moves the object over the XZ plane each physics step, either toward a random point in a target
 * box or toward a BreakAfterTime destination override. It then adds that component's evasion
 * vector and scales the result by its speed factor. SetTarget and LoseTarget switch box pursuit on
 * and off, and entering the box clears it.
 */
using UnityEngine;

public class MoveAI : MonoBehaviour {

    public float speed;
    public Bounds targetArea;

    public bool hasTarget;

    // Start is called before the first frame update
    void Start() {
        hasTarget = false;
    }

    public void SetTarget(Bounds target) {
        targetArea = target;
        hasTarget = true;
    }

    public void LoseTarget() {
        hasTarget = false;
    }

    private void FixedUpdate() {
        Vector2 moveVector = Vector2.zero;

        // Skips movement while vertical speed exceeds 0.1, e.g. while falling.
        if (Mathf.Abs(GetComponent<Rigidbody>().velocity.y) > 0.1f) {
            return;
        }

        if (hasTarget) {
            // Contains also tests y, so the box must span the object's height for the target to
            // clear.
            if(targetArea.Contains(transform.position) == false) {
                // A new random point is drawn every step, so the heading wavers across the box.
                Vector2 moveTowards = new Vector2(targetArea.center.x + targetArea.extents.x * Random.Range(-1.0f, 1.0f), targetArea.center.z + targetArea.extents.z * Random.Range(-1.0f, 1.0f));

                Vector2 moveVectorDirection = (moveTowards - new Vector2(transform.position.x, transform.position.z)).normalized;
                moveVector = moveVectorDirection * speed * Time.fixedDeltaTime;
            }
            else {
                hasTarget = false;
            }
        }

        var breakComp = GetComponent<BreakAfterTime>();
        {
            // A nonzero override replaces any target heading.
            if (breakComp.destinationOverride.magnitude > Mathf.Epsilon) {
                Vector2 moveVectorDirection = (new Vector2(breakComp.destinationOverride.x, breakComp.destinationOverride.z) - new Vector2(transform.position.x, transform.position.z)).normalized;
                moveVector = moveVectorDirection * speed * Time.fixedDeltaTime;
            }

            moveVector += breakComp.GetEvasionVector() * speed * Time.fixedDeltaTime;
            moveVector *= breakComp.GetSpeedOverride();
        }

        if (moveVector.magnitude < Mathf.Epsilon) return;

        transform.position += new Vector3(moveVector.x, 0.0f, moveVector.y);
    }
}
