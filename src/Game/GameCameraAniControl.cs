/*
 * Drives the scene camera from an animated prefab. CreateCameraAnim destroys any previous
 * instance, stores the look-at mode in a static, instantiates the prefab and calls Play, which
 * starts the first clip and queues the rest. Each LateUpdate copies the animated child onto
 * mainCamera; in look-at mode a second child serves as the aim point. When a clip ends, LateUpdate
 * starts the next queued one.
 */
using UnityEngine;
using ZenmeNia;
using System.Collections.Generic;
namespace Game
{
	public class GameCameraAniControl : MonoBehaviour
	{
		/// <summary>
		/// Static and set before instantiation, so Play and LateUpdate of the single live instance
		/// read the mode given at creation.
		/// </summary>
		private static bool m_NeedLookAt = false;

		public float Length{
			get{ 
				return GetComponent<Animation> ().clip.length;
			}
		}	
		private Transform m_MoveTrans;
		private Transform m_LookTrans;

		protected Animation ani;

		private int aniClips;

		public static Camera mainCamera;
		private static GameCameraAniControl cameraControl;
		int i;
		int curClipIndex = 1;
		List<string> clipNames = new List<string> ();

		protected virtual void Play(){
			if (m_NeedLookAt) {
				m_MoveTrans = transform.GetChild (0);
				m_LookTrans = transform.GetChild (1);
			} else {
				m_MoveTrans = transform.GetChild (0);
			}

			ani = GetComponent<Animation> ();
			aniClips = ani.GetClipCount ();
			foreach (AnimationState state in ani) {
				clipNames.Add (state.name);
			}

			// The first clip starts at once and is removed from the queue; LateUpdate plays the
			// remaining clips in their enumeration order.
			if (clipNames.Count > 0) {
				ani.Play (clipNames [0]);
				clipNames.RemoveAt (0);
			}
		}

		public bool IsPlaying {
			get {
				if (ani == null)
					return false;
				return ani.isPlaying;
			}
		}

		public static GameCameraAniControl CreateCameraAnim (string path, Transform parent, bool needLookAt = false)
		{
			if (cameraControl != null) {
				Destroy (cameraControl.gameObject);
				cameraControl = null;
			}
			m_NeedLookAt = needLookAt;


			cameraControl = TallenorLoad.Instantiate<GameCameraAniControl> (path,
				parent, TallenorLoad.TransStayOption.Local);
			cameraControl.Play ();
			return cameraControl;
		}

		public static void ClearCameraAnim ()
		{
			if (cameraControl != null) {
				Destroy (cameraControl.gameObject);
				cameraControl = null;
			}
		}

		protected virtual void LateUpdate ()
		{
			// Nothing moves until mainCamera is assigned from outside.
			if (mainCamera == null) {
				return;
			}
			if (ani.isPlaying) {
				if (m_NeedLookAt) {
					mainCamera.transform.position = m_MoveTrans.position;
					mainCamera.transform.LookAt (m_LookTrans.position);
				} else {
					mainCamera.transform.position = m_MoveTrans.position;
					mainCamera.transform.eulerAngles = m_MoveTrans.eulerAngles;
				}
			} else {
				// Once the queue is empty, the camera stays where the last frame put it.
				if (clipNames.Count > 0) {
					ani.Play (clipNames [0]);
					clipNames.RemoveAt (0);
					if (m_NeedLookAt) {
						mainCamera.transform.position = m_MoveTrans.position;
						mainCamera.transform.LookAt (m_LookTrans.position);
					} else {
						mainCamera.transform.position = m_MoveTrans.position;
						mainCamera.transform.eulerAngles = m_MoveTrans.eulerAngles;
					}
				}
			}
		}
	}
}
