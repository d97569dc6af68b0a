// Stand-in for the Esri ArcGIS Maps SDK samples: the camera controller. Keys W/A/S/D/Q/E move the
// camera (speed follows altitude), the scroll wheel zooms along the mouse ray, a left drag pans
// (a plane for a local map, the globe for a global one) and a right drag turns the camera.
using Esri.ArcGISMapsSDK.Components;
using Esri.ArcGISMapsSDK.Utils.Math;
using Esri.HPFramework;
using Unity.Mathematics;
using UnityEngine;

namespace Esri.ArcGISMapsSDK.Samples.Components
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(HPTransform))]
    public class ArcGISCameraControllerComponent : MonoBehaviour
    {
        private const float RotationDegreesPerPixel = 0.2f;

        protected HPTransform hpTransform;
        protected ArcGISMapComponent arcGISMapComponent;
        protected bool firstDragStep = true;

        public double MaxSpeed = 2000000;
        public double MinSpeed = 1000;
        public double MinCameraHeight = 1.8;

        protected float TranslationSpeed;

        private double3 _dragStartPoint;
        private Vector3 _lastMousePosition;

        protected virtual void Awake()
        {
            hpTransform = GetComponent<HPTransform>() ?? gameObject.AddComponent<HPTransform>();
        }

        protected virtual void OnEnable()
        {
            arcGISMapComponent = GetComponentInParent<ArcGISMapComponent>(true) ?? FindAnyObjectByType<ArcGISMapComponent>();
            _lastMousePosition = GetMousePosition();
        }

        protected virtual void OnDisable()
        {
        }

        private void Update()
        {
            if (arcGISMapComponent == null)
                arcGISMapComponent = GetComponentInParent<ArcGISMapComponent>(true) ?? FindAnyObjectByType<ArcGISMapComponent>();
            if (arcGISMapComponent == null || hpTransform == null)
                return;
            UpdateImplementation();
        }

        protected virtual void UpdateImplementation()
        {
            var altitude = arcGISMapComponent.View.WorldToGeographic(hpTransform.UniversePosition).Z;
            UpdateSpeed(altitude);

            var totalTranslation = GetTotalTranslation();
            var scroll = GetMouseScollValue();
            if (scroll != 0)
                totalTranslation += GetMouseRayCastDirection() * GetMouseScollDelta(altitude);
            CheckMoveCamera(totalTranslation);

            DragMouseEvent();
            hpTransform.UpdateUnityTransformWorldSpace();
        }

        protected virtual void UpdateSpeed(double height)
        {
            TranslationSpeed = (float)System.Math.Min(MaxSpeed, System.Math.Max(MinSpeed, height));
        }

        protected virtual double3 GetTotalTranslation()
        {
            var direction = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) direction += hpTransform.Forward;
            if (Input.GetKey(KeyCode.S)) direction -= hpTransform.Forward;
            if (Input.GetKey(KeyCode.D)) direction += hpTransform.Right;
            if (Input.GetKey(KeyCode.A)) direction -= hpTransform.Right;
            if (Input.GetKey(KeyCode.E)) direction += hpTransform.Up;
            if (Input.GetKey(KeyCode.Q)) direction -= hpTransform.Up;
            return HPMath.ToDouble3(direction) * (TranslationSpeed * Time.deltaTime);
        }

        /// <summary>Moves the camera by the translation, keeping it at least MinCameraHeight above the ellipsoid.</summary>
        protected virtual void CheckMoveCamera(double3 totalTranslation)
        {
            if (totalTranslation.Equals(double3.zero))
                return;
            var position = hpTransform.UniversePosition + totalTranslation;
            var view = arcGISMapComponent.View;
            var geographic = view.WorldToGeographic(position);
            if (geographic.Z < MinCameraHeight)
                position = view.GeographicToWorld(new GameEngine.Geometry.ArcGISPoint(geographic.X, geographic.Y, MinCameraHeight, geographic.SpatialReference));
            hpTransform.UniversePosition = position;
        }

        protected virtual float GetMouseScollValue() => Input.mouseScrollDelta.y;

        protected virtual double GetMouseScollDelta(double altitude) => System.Math.Max(1, System.Math.Abs(altitude)) * 0.1 * GetMouseScollValue();

        protected virtual Vector3 GetMousePosition() => Input.mousePosition;

        protected virtual Vector3 GetDeltaMouse() => GetMousePosition() - _lastMousePosition;

        protected virtual bool IsMouseLeftClicked() => Input.GetMouseButton(0);

        protected virtual bool IsMouseRightClicked() => Input.GetMouseButton(1);

        /// <summary>Left drag pans, right drag turns; releasing the button ends the drag (firstDragStep is set again).</summary>
        protected virtual void DragMouseEvent()
        {
            var deltaMouse = GetDeltaMouse();
            if (IsMouseLeftClicked())
            {
                // the grabbed point is taken at the press and followed only while the mouse moves, as a right drag turns only then
                if (!firstDragStep && deltaMouse == Vector3.zero) { _lastMousePosition = GetMousePosition(); return; }
                var position = hpTransform.UniversePosition;
                if (arcGISMapComponent.MapType == GameEngine.Map.ArcGISMapType.Global)
                {
                    var rotation = hpTransform.UniverseRotation;
                    GlobalDragging(ref position, ref rotation);
                    hpTransform.UniverseRotation = rotation;
                }
                else
                {
                    LocalDragging(ref position);
                }
                hpTransform.UniversePosition = position;
            }
            else
            {
                firstDragStep = true;
                if (IsMouseRightClicked() && deltaMouse != Vector3.zero)
                    Turn(deltaMouse);
            }
            _lastMousePosition = GetMousePosition();
        }

        /// <summary>Keeps the ground point grabbed first under the mouse, on the plane at altitude zero.</summary>
        protected virtual void LocalDragging(ref double3 cartesianPosition)
        {
            var direction = GetMouseRayCastDirection();
            if (System.Math.Abs(direction.y) < 1e-9)
                return;
            var distance = -cartesianPosition.y / direction.y;
            if (distance <= 0)
                return;
            var hit = cartesianPosition + direction * distance;
            if (firstDragStep)
            {
                _dragStartPoint = hit;
                firstDragStep = false;
                return;
            }
            var move = _dragStartPoint - hit;
            cartesianPosition += new double3(move.x, 0, move.z);
        }

        /// <summary>Turns the globe about its centre so the point grabbed first (on the ellipsoid: the equatorial radius's sphere
        /// in a space with the polar axis stretched) stays under the mouse.</summary>
        protected virtual void GlobalDragging(ref double3 cartesianPosition, ref quaternion cartesianRotation)
        {
            var direction = GetMouseRayCastDirection();
            var radius = firstDragStep ? Utils.GeoCoord.Geodesy.A : System.Math.Sqrt(math.dot(_dragStartPoint, _dragStartPoint));
            var stretch = new double3(1, firstDragStep ? 1 / (1 - Utils.GeoCoord.Geodesy.F) : 1, 1);
            if (!IntersectSphere(cartesianPosition * stretch, HPMath.Normalize(direction * stretch), radius, out var hit))
                return;
            hit.y /= stretch.y;
            if (firstDragStep)
            {
                _dragStartPoint = hit;
                firstDragStep = false;
                return;
            }
            var axis = Quaterniond.Cross(hit, _dragStartPoint);
            var axisLength = System.Math.Sqrt(math.dot(axis, axis));
            if (axisLength < 1e-12)
                return;
            var angle = System.Math.Atan2(axisLength, math.dot(hit, _dragStartPoint)) * 180.0 / System.Math.PI;
            var turn = Quaterniond.AngleAxis(angle, axis);
            cartesianPosition = turn * cartesianPosition;
            cartesianRotation = (turn * cartesianRotation.ToQuaterniond()).Normalized().ToQuaternion();
        }

        /// <summary>The universe direction of the ray from the camera through the mouse.</summary>
        protected virtual double3 GetMouseRayCastDirection()
        {
            var camera = GetComponent<Camera>();
            var worldDirection = camera != null ? camera.ScreenPointToRay(GetMousePosition()).direction : transform.forward;
            var root = GetComponentInParent<HPRoot>();
            var direction = HPMath.ToDouble3(worldDirection);
            if (root != null)
                direction = root.InverseTransformPoint(direction) - root.InverseTransformPoint(double3.zero);
            return HPMath.Normalize(direction);
        }

        private void Turn(Vector3 deltaMouse)
        {
            var position = hpTransform.UniversePosition;
            var rotation = hpTransform.UniverseRotation.ToQuaterniond();
            var up = HPMath.Normalize(arcGISMapComponent.View.GetENUReference(position).c1.xyz);
            var yaw = Quaterniond.AngleAxis(deltaMouse.x * RotationDegreesPerPixel, up);
            var pitch = Quaterniond.AngleAxis(-deltaMouse.y * RotationDegreesPerPixel, new double3(1, 0, 0));
            hpTransform.UniverseRotation = (yaw * rotation * pitch).Normalized().ToQuaternion();
        }

        private static bool IntersectSphere(double3 origin, double3 direction, double radius, out double3 hit)
        {
            var b = math.dot(origin, direction);
            var c = math.dot(origin, origin) - radius * radius;
            var discriminant = b * b - c;
            hit = default;
            if (discriminant < 0)
                return false;
            var t = -b - System.Math.Sqrt(discriminant);
            if (t < 0)
                t = -b + System.Math.Sqrt(discriminant);
            if (t < 0)
                return false;
            hit = origin + direction * t;
            return true;
        }
    }
}
