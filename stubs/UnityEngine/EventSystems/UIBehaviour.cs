// Stand-in for UnityEngine.EventSystems' UIBehaviour, the base of every UI component (Unity does not run here).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
