// Stand-in for LeTai's TrueShadow component (holds its settings; no shadow is drawn).
using UnityEngine.EventSystems;

namespace LeTai.TrueShadow
{
    public class TrueShadow : UIBehaviour
    {
        public bool Inset;
    }
}
