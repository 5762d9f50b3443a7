/*
 * Turns input actions into first-person control: callbacks store the look and move vectors or pass
 * sprint, jump and crouch presses to entity.movement, and tick, called once per frame by the
 * owner, applies them. Look yaws the player transform and pitches look_target, while the move
 * vector and the crouch update go to entity.movement. The constructor enables the actions, so
 * dispose must be called to unsubscribe and release them.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace player
{
    public class movement
    {
        Transform player_transform;
        Transform look_target;

        Vector2 look_input;
        Vector2 move_input;
        float   v_rot;

        /// <summary>
        /// Overwritten by the constructor argument.
        /// </summary>
        float sensitivity = 0.7f;
        Vector2 look_limit = new Vector2(-90f, 90f);

        input_actions input;

        entity.movement e_movement;

        public movement(Transform t_p, Transform t_l, float s, entity.movement e_m)
        {
            player_transform = t_p;
            look_target      = t_l;
            sensitivity      = s;
            e_movement       = e_m;

			input = new input_actions();
			input.player.look.performed += get_look;
			// Canceled also routes here so the stored vector drops to zero when input stops;
			// otherwise the last value would keep applying on every tick.
			input.player.look.canceled  += get_look;
			input.player.move.performed += get_move;
			input.player.move.canceled  += get_move;
            input.player.sprint.performed  += on_sprint;
            input.player.jump.performed    += on_jump;
            input.player.crouch.performed  += on_crouch;
            input.Enable();
        }

        public void tick()
        {
            look();
            e_movement.move(move_input);
            e_movement.update_crouch(look_target);
        }

        /// <summary>
        /// Pitch is kept in v_rot rather than read back from the transform so it can be clamped,
        /// e.g. v_rot 85, look y -10 and sensitivity 0.7 give 92, clamped to 90.
        /// </summary>
        void look()
        {
            float x = look_input.x * sensitivity;
            player_transform.Rotate(Vector3.up * x);

            v_rot -= look_input.y * sensitivity;
            v_rot  = Mathf.Clamp(v_rot, look_limit.x, look_limit.y);
            look_target.localRotation = Quaternion.Euler(v_rot, 0f, 0f);
        }
        
        public void dispose()
        {
            if(input==null) return;

            input.player.look.performed -= get_look;
			input.player.look.canceled  -= get_look;
			input.player.move.performed -= get_move;
			input.player.move.canceled  -= get_move;
            input.player.sprint.performed  -= on_sprint;
            input.player.jump.performed    -= on_jump;
            input.player.crouch.performed  -= on_crouch;

            input.Disable();
            input.Dispose();
        }

		public void get_look(InputAction.CallbackContext context)
		{
			look_input = context.ReadValue<Vector2>();
		}
		public void get_move(InputAction.CallbackContext context)
		{
			move_input = context.ReadValue<Vector2>();
		}
        public void on_sprint(InputAction.CallbackContext context)
        {
            e_movement.sprint();
        }
        public void on_jump(InputAction.CallbackContext context)
        {
            e_movement.jump();
        }
        public void on_crouch(InputAction.CallbackContext context)
        {
            e_movement.crouch();
        }
    }
}   
