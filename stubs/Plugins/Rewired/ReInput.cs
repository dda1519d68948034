// Stand-in for the Rewired input plugin: no input device is attached, so nothing is ever pressed or moved.
using System.Collections.Generic;

namespace Rewired
{
    public enum ControllerType
    {
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();

        public sealed class PlayerHelper
        {
            private readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

            public Player GetPlayer(int playerId)
            {
                Player player;
                if (!byId.TryGetValue(playerId, out player))
                {
                    byId[playerId] = player = new Player(playerId);
                }
                return player;
            }
        }
    }

    public sealed class Player
    {
        public readonly int id;

        internal Player(int id) { this.id = id; }

        /// <summary>
        /// Every query in this stub returns a fixed false or zero whatever the action name, unlike
        /// Rewired, which reports the state of the controllers mapped to that action.
        /// </summary>
        public bool GetButton(string actionName) { return false; }

        public bool GetButtonDown(string actionName) { return false; }

        public bool GetButtonUp(string actionName) { return false; }

        public float GetAxis(string actionName) { return 0f; }

        public bool IsCurrentInputSource(string actionName, ControllerType controllerType) { return false; }
    }
}
