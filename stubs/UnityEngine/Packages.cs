// Stand-in for the Unity packages the scripts use, state only: UI (Image), Tilemaps, 2D Pixel
// Perfect, the UI event system, TextMeshPro, Cinemachine and NaughtyAttributes. Nothing is drawn
// and no camera is driven. It is not the packages' code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        private Material m_material;

        public Material material
        {
            get => m_material ?? Resources.Load<Material>("Default UI Material");
            set => m_material = value;
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }
    public class TilemapRenderer : Renderer { }
}

namespace UnityEngine.U2D
{
    public class PixelPerfectCamera : Behaviour
    {
        public int refResolutionX = 320;
        public int refResolutionY = 180;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; private set; }
        private GameObject m_selected;

        public GameObject currentSelectedGameObject => m_selected;
        public void SetSelectedGameObject(GameObject selected) => m_selected = selected;

        private void OnEnable() => current = this;

        private void OnDisable()
        {
            if (current == this) { current = null; }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}

namespace Cinemachine
{
    public class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        /// <summary>Pipeline components sit on the virtual camera's own object here.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        /// <summary>
        /// The rotation argument is ignored; only this object's own transform is moved.
        /// </summary>
        public void ForceCameraPosition(Vector3 pos, Quaternion rot) => transform.position = pos;
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain;
        public float m_FrequencyGain;
    }

    public class CinemachineConfiner2D : MonoBehaviour
    {
        public Collider2D m_BoundingShape2D;
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target { public Transform target; public float weight; public float radius; }

        public List<Target> m_Targets = new List<Target>();

        public void AddMember(Transform t, float weight, float radius) =>
            m_Targets.Add(new Target { target = t, weight = weight, radius = radius });

        public void RemoveMember(Transform t) => m_Targets.RemoveAll(m => m.target == t);
    }
}

namespace NaughtyAttributes
{
    public enum EButtonEnableMode { Always, Editor, Playmode }

    /// <summary>Inspector button: the host's "call" command stands in for a click.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class AnimatorParamAttribute : Attribute
    {
        public AnimatorParamAttribute(string animatorName) { }
    }
}
