using UnityEngine;

namespace PrizeFighterMod
{
    // ---------------------------------------------------------------- Entities

    // Just enough IEntity for a plain GameObject: its position and its scale.
    internal sealed class GoEntity : S1API.Entities.Interfaces.IEntity
    {
        private readonly GameObject _go;
        public GameObject gameObject => _go;
        /// <summary>
        /// The world position. Setting Scale makes the scale uniform, which drops any per-axis
        /// scale.
        /// </summary>
        public Vector3 Position { get => _go.transform.position; set => _go.transform.position = value; }
        public float Scale { get => _go.transform.localScale.x; set => _go.transform.localScale = Vector3.one * value; }
        public GoEntity(GameObject go) { _go = go; }
    }
}
