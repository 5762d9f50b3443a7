/*
 * Builds an entity.movement over this object's CharacterController and wraps it in player
 * movement, which Update ticks every frame unless ui.input has unlocked the cursor.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace player
{
    public class manager : MonoBehaviour
    {
        [SerializeField] Transform look_target;

        movement m;
        entity.movement e_m;

        void Start()
        {
            e_m = new entity.movement(transform, GetComponent<CharacterController>());
            m = new movement(transform, look_target, 0.1f, e_m);
        }

        void Update()
        {
            if(ui.input.CURSOR_UNLOCK) return;
            m.tick();
        }
        void OnDestroy()
        {
            // Unsubscribes and disposes the input actions.
            m.dispose();
        }
    }
}
