/*
 * Chooses one active Cinemachine camera from a serialized list: in Update, while CameraIndex
 * differs from _previousCameraIndex, the selected camera gets priority 1 and every other camera
 * gets 0. SetCameraIndex and OnValidate clamp the index into the list's range; with an empty list
 * both clamp it to -1.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

namespace Velocity.Code.Util
{
    public class CinemachineCameraSelector : MonoBehaviour
    {
        [SerializeField] private List<CinemachineCamera> Cameras;
        public int CameraIndex = 0;
        int _previousCameraIndex = -1;


        public void SetCameraIndex(int index)
        {
            if (index < 0) index = 0;
            if (index > Cameras.Count - 1) index = Cameras.Count - 1;

            CameraIndex = index;
        }

        void OnValidate()
        {
            if (CameraIndex < 0) CameraIndex = 0;
            if (CameraIndex > Cameras.Count - 1) CameraIndex = Cameras.Count - 1;
        }

        void Update()
        {
            if (CameraIndex != _previousCameraIndex)
            {
                for (int i = 0; i < Cameras.Count; i++)
                {
                    Cameras[i].Priority = (i == CameraIndex) ? 1 : 0;
                }
            }

        }
    }
}
