// Stand-in for Unity's Input System package: actions whose values the host sets as a device would,
// raising started / performed / canceled; tracked devices; the tracked pose driver.
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public class InputAction
    {
        [SerializeField] private string m_Name;
        private object value;

        public InputAction() : this(null) { }
        public InputAction(string name) => m_Name = name ?? "";

        public string name => m_Name;
        public bool enabled { get; private set; }
        public InputControl activeControl { get; set; }

        public event Action<CallbackContext> started, performed, canceled;

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;

        // The device's part: a new value; an enabled action raises its phases.
        public void SetValue(object newValue)
        {
            bool was = IsActuated(value), now = IsActuated(newValue);
            value = newValue;
            if (!enabled) return;
            var context = new CallbackContext { action = this };
            if (now && !was) started?.Invoke(context);
            if (now) performed?.Invoke(context);
            if (!now && was) canceled?.Invoke(context);
        }

        private static bool IsActuated(object v) => v != null && !v.Equals(Activator.CreateInstance(v.GetType()));

        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
        }
    }

    [Serializable]
    public struct InputActionProperty
    {
        [SerializeField] private InputAction m_Action;
        [SerializeField] private InputActionReference m_Reference;

        public InputActionProperty(InputAction action) { m_Action = action; m_Reference = null; }

        public InputAction action => m_Reference ? m_Reference.action : m_Action;
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }

    public class InputControl
    {
        /// <summary>
        /// Settable here so a control can be given its device; in the Input System package a
        /// control's device is read-only.
        /// </summary>
        public virtual InputDevice device { get; set; }
    }

    public class InputDevice : InputControl
    {
        public override InputDevice device => this;
    }

    public class IntegerControl : InputControl
    {
        public int value;
        public int ReadValue() => value;
    }

    public class TrackedDevice : InputDevice
    {
        public IntegerControl trackingState { get; } = new IntegerControl();
    }
}

namespace UnityEngine.InputSystem.XR
{
    // Each frame reads the pose inputs and hands them to SetLocalTransform.
    public class TrackedPoseDriver : MonoBehaviour
    {
        public enum TrackingType { RotationAndPosition, RotationOnly, PositionOnly }

        public TrackingType trackingType;
        [SerializeField] private InputActionProperty m_PositionInput;
        [SerializeField] private InputActionProperty m_RotationInput;

        private void Update()
        {
            // Poses are read only in Update here; the package's driver by default also updates
            // just before rendering.
            var position = m_PositionInput.action?.ReadValue<Vector3>() ?? transform.localPosition;
            var rotation = m_RotationInput.action?.ReadValue<Quaternion>() ?? transform.localRotation;
            SetLocalTransform(position, rotation);
        }

        protected virtual void SetLocalTransform(Vector3 newPosition, Quaternion newRotation)
        {
            if (trackingType != TrackingType.PositionOnly) transform.localRotation = newRotation;
            if (trackingType != TrackingType.RotationOnly) transform.localPosition = newPosition;
        }
    }
}
