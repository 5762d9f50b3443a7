using System;
using UnityEngine.InputSystem;

/// <summary>
/// The project's input actions, in the shape the engine generates from them: the map inv for the
/// stash and the map player for walking, each action with one binding.
/// </summary>
public class input_actions : IDisposable
{
    public class inv_map
    {
        public InputAction open = new InputAction("open", binding: "<Keyboard>/tab");
        public InputAction rotate = new InputAction("rotate", binding: "<Keyboard>/r");
        public InputAction delete = new InputAction("delete", binding: "<Keyboard>/delete");
    }

    public class player_map
    {
        public InputAction look = new InputAction("look", binding: "<Mouse>/delta");
        public InputAction move = new InputAction("move", binding: "<Keyboard>/wasd");
        public InputAction sprint = new InputAction("sprint", binding: "<Keyboard>/leftShift");
        public InputAction jump = new InputAction("jump", binding: "<Keyboard>/space");
        public InputAction crouch = new InputAction("crouch", binding: "<Keyboard>/c");
    }

    public inv_map inv = new inv_map();
    public player_map player = new player_map();

    InputAction[] all => new[] { inv.open, inv.rotate, inv.delete, player.look, player.move, player.sprint, player.jump, player.crouch };

    public void Enable() { foreach (var a in all) a.Enable(); }
    public void Disable() { foreach (var a in all) a.Disable(); }
    public void Dispose() { foreach (var a in all) a.Dispose(); }
}
