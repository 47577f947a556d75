using UnityEngine;

// ReSharper disable once CheckNamespace

public partial class AttackManager : MonoBehaviour
{
}
