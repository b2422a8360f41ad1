// Stand-ins for the player controllers LockCursor switches (Unity's Standard Assets first-person
// controller and the community ExtendedFlycam): LockCursor only finds them and enables or disables them.
using UnityEngine;

public class ExtendedFlycam : MonoBehaviour { }

namespace UnityStandardAssets.Characters.FirstPerson
{
    public class FirstPersonController : MonoBehaviour { }
}
