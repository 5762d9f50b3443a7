/*
 * Moves a CharacterController each call from 2D input. Horizontal motion follows the given
 * transform's forward and right at the current walk, sprint or crouch speed, and a separate
 * vertical velocity carries gravity and jumps. Sprint and crouch are toggles that block each
 * other, and update_speed recomputes the speed after each toggle. update_crouch eases the
 * collider, and optionally a camera, toward the target shape, moving only part of the way per
 * call.
 */
using UnityEngine;

namespace entity {
    public class movement {
        private const float MOVE_SPEED = 3f;
        private const float SPRINT_SPEED = 5f;
        private const float CROUCH_SPEED = 2f;
        private const float JUMP_HEIGHT = 1f;
        private const float GRAVITY = -9.81f;

        private const float CROUCH_TRANS_SPEED = 5f;
        private const float STAND_HEIGHT = 1.7f;
        private const float STAND_CENTER = 0.85f;
        private const float CROUCH_HEIGHT = 1f;
        private const float CROUCH_CENTER = 0.5f;

        private Transform transform;
        private CharacterController cc;

        private Vector3 velocity;
        private bool is_sprint = false;
        private bool is_crouch = false;
        
        private float speed;

        public movement(Transform _t, CharacterController _cc) {
            transform = _t;
            cc = _cc;
            speed = MOVE_SPEED;
        }

        public float get_speed() {
            return speed;
        }
        
        /// <summary>
        /// Sprint is checked before crouch, but sprint() and crouch() refuse to switch one on while
        /// the other is on.
        /// </summary>
        private void update_speed() {
            if (is_sprint) {
                speed = SPRINT_SPEED;
            }
            else if (is_crouch) {
                speed = CROUCH_SPEED;
            } else {
                speed = MOVE_SPEED;
            }
        }

        public void move(Vector2 input) {
            // Input with magnitude under 0.1 cancels sprinting, so letting go drops back to
            // walking speed; crouch is kept.
            if (input.magnitude < 0.1) {
                is_sprint = false;
                update_speed();
            }
            
            float delta = Time.deltaTime;
            Vector3 input_dir = transform.forward * input.y + transform.right * input.x;
            cc.Move(input_dir * speed * delta);
            // Vertical velocity persists across calls and resets only while grounded and falling;
            // otherwise gravity accumulates, about -0.16 per frame at 60 fps.
            if (cc.isGrounded && velocity.y < 0) {
                velocity.y = -2f; // Force the player onto the ground
            } else {
                velocity.y += GRAVITY * delta;
            }
            cc.Move(velocity * delta);
        }

        public void update_crouch(Transform t = null) {
            float targetHeight = is_crouch ? CROUCH_HEIGHT : STAND_HEIGHT;
            float targetCenter = is_crouch ? CROUCH_CENTER : STAND_CENTER;

            // Smoothly interpolate between the current and target height/center
            cc.height = Mathf.Lerp(cc.height, targetHeight, CROUCH_TRANS_SPEED * Time.deltaTime);
            // The lerp factor 5 × deltaTime closes a fixed share of the remaining gap per call,
            // about 8% at 60 fps, so the shape approaches the target with no set end time.
            cc.center = Vector3.Lerp(cc.center, new Vector3(0, targetCenter, 0), CROUCH_TRANS_SPEED * Time.deltaTime);

            if (t != null) {
                float targetCameraHeight = (is_crouch ? CROUCH_HEIGHT : STAND_HEIGHT) - 0.1f;
                t.localPosition = Vector3.Lerp(t.localPosition, new Vector3(0, targetCameraHeight, 0), CROUCH_TRANS_SPEED * Time.deltaTime);
            }
        }

        public void sprint() {
            if (is_crouch) {
                return;
            }
            
            is_sprint = !is_sprint;
            update_speed();
        }

        public void jump() {
            if (!cc.isGrounded) {
                return;
            }
            
            // Launch speed from v = sqrt(2gh): sqrt(1 × 2 × 9.81) ≈ 4.43, which gravity in move()
            // brings to zero near a height of 1.
            velocity.y = Mathf.Sqrt(JUMP_HEIGHT * -2 * GRAVITY);
        }

        public void crouch() {
            if (is_sprint) {
                return;
            }
            
            is_crouch = !is_crouch;
            update_speed();
        }
    }
}
