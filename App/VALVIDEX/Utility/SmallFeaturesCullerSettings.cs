/*
 * Scene component that holds small-feature culling settings and publishes itself through Instance.
 * Prepare scores each feature against Camera.main, and a lower sortValue means a higher drawing
 * priority.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VALVIDEX.Utility {
    public class SmallFeaturesCullerSettings : MonoBehaviour {
        public enum Policy {
            basic,
            angle,
            angleMag,
        }

        public static SmallFeaturesCullerSettings Instance { get; private set; }

        public Policy policy;
        public int maxSmallFeatures;
        public float frameSliceMilliseconds = 16f;
        public bool threaded = true;

        [Range(0.1f, 1000)]
        public float angleWeight = 1.0f;
        
        private const float HalfPi = (float) System.Math.PI / 2.0f;
        private Camera mainCamera;
        private Vector3 mainCameraPos;
        private Vector3 mainCameraForward;
        private float maxRadFOV;

        private SmallFeaturesCullerSettings() {
            Instance = this;
        }

        public void Prepare(List<SmallFeature> smallFeatures) {
            mainCamera = Camera.main;

            // Without an enabled main camera, the sort values keep what they held before.
            if (mainCamera == null || mainCamera.enabled == false) {
                return;
            }
            
            mainCameraPos = mainCamera.transform.position;
            mainCameraForward = mainCamera.transform.forward;

            // maxRadFOV is the half-angle from the view axis to a frustum corner. Example: 60°
            // vertical at 16:9 gives tangents 0.577 and 1.026, combined 1.177, about 0.866
            // radians.
            var yRad = Mathf.Tan(mainCamera.fieldOfView * Mathf.Deg2Rad * 0.5f);
            var xRad = yRad * mainCamera.aspect;
            var rad = Mathf.Sqrt(yRad * yRad + xRad * xRad);

            maxRadFOV = Mathf.Atan(rad);

            for (var i = 0; i < smallFeatures.Count; i++) {
                var smallFeature = smallFeatures[i];
                var renderer = smallFeature.renderer;

                switch (policy) {
                    // Angle in radians between the view direction and the bounds center: 0
                    // straight ahead, π directly behind.
                    case Policy.angle: {
                        var p = (renderer.bounds.center - mainCameraPos).normalized;
                        var cosT = Vector3.Dot(mainCameraForward, p);

                        smallFeature.sortValue = Mathf.Acos(cosT);
                        break;
                    }
                    case Policy.angleMag: {
                        var vec = renderer.bounds.center - mainCameraPos;
                        var mag = vec.magnitude;
                        var vecNormal = vec / mag;
                        var cosT = Mathf.Acos(Vector3.Dot(mainCameraForward, vecNormal));

                        // Features beyond the corner half-angle gain 1000, so they sort after
                        // in-view features that are not far away.
                        if (cosT > maxRadFOV) {
                            mag += 1000f;
                        }

                        smallFeature.sortValue = cosT * angleWeight + mag;

                        break;
                    }
                    default: {
                        // Squared depth along the view direction, so a feature in front and one
                        // behind at equal depth tie.
                        var dPos = renderer.bounds.center - mainCameraPos;
                        var val = Vector3.Dot(dPos, mainCameraForward);

                        smallFeature.sortValue = val * val;
                        break;
                    }
                }
            }
        }
    }
}
