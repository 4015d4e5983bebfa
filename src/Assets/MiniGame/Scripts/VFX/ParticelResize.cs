/*
 * On Start and on each OnEnable, DoScale multiplies the emitter's min and max particle sizes by
 * the entry for the current aspect ratio, at most once per component. It does this only when the
 * screen dpi is at or above threshold_dpi. When isFullParam is set it also shifts the local
 * position by offsetPosition.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;

[RequireComponent(typeof(ParticleEmitter))]
public class ParticelResize : BaseBehavior {
	
	[System.Serializable]
	public struct ResizeParams {
		public float scaleSize;
		public bool isFullParam; // флаг установки доп. параметров в том числе и позиции трансформации
		
		public float scaleEllipsoid;
		public Vector3 offsetPosition;
		public Vector3 scalePosition;
	}

	private ParticleEmitter _pe;
	private bool _doResize; // ресайз юнека одноразовый "allready Done"

	[InspectorComment("умножать на scale только для  dpi > threshold")]
	public float threshold_dpi = 250;
    public Dictionary<MageAppAspectRatio, ResizeParams> resizeParam = new Dictionary<MageAppAspectRatio, ResizeParams>();
    
	void DoScale() {
		if (_doResize) {
			return;
		}

		// A low-dpi screen is marked as done without scaling, so later enables never rescale it.
		if (Screen.dpi < threshold_dpi) {
			_doResize = true;
			return;
		}

		if (_pe == null) {
			_pe = GetComponent<ParticleEmitter>();
		}

		if (_pe) {
			MageAppAspectRatio assetRatio = AppState.Instance.Aspect;

			if (resizeParam.ContainsKey(assetRatio)) {

				ResizeParams param = resizeParam[assetRatio];

				// For example, with scaleSize 1.5, a minSize of 0.2 becomes 0.3.
				_pe.minSize *= param.scaleSize;
				_pe.maxSize *= param.scaleSize;

				if (param.isFullParam) {
					transform.localPosition += param.offsetPosition;
				}
			}
			
			// This is also marked done when the aspect has no entry. Only a missing emitter leaves
			// it unmarked, so the next OnEnable tries again.
			_doResize = true;
		}
	}


	void Start () {
		DoScale();
	}

	void OnEnable () {
		DoScale();
	}
}
