using UnityEngine;

namespace Game.Core
{
    public class GameMain : MonoBehaviour
    {
    }
}
