/*
 * Highlights a pressed object by tinting its material's _Color, and runs a subclass action when
 * the press is released over it. Awake runs Init at once, or delays it by waitFrameBeforeInit
 * through the coroutine helper. Init takes renderObject (or else this object's Renderer) and its
 * material, and stores the starting color as _baseColor. A press sets selectingColor and the
 * pressed flag, and an exit restores the color and clears the flag. A release fires TouchAction
 * only while the flag is still set.
 */
using UnityEngine;


public class BaseSelectedButtonWidget : MonoBehaviour
{
    public Renderer renderObject;
    public int waitFrameBeforeInit;
		
    public Color selectingColor = new Color(0.5f, 0.5f,  0.5f, 1.0f);
	
    private Color _baseColor = Color.white;
    private Material _mat = null;
    private bool _isLeaveMouse = false;
	
    protected void SetSelectedState(bool isLeaveMouse)
    {
        // The flag is stored before the material checks, so press and release still act as a
        // button when there is no Renderer or no _Color property.
        this._isLeaveMouse = isLeaveMouse;
        if (this._mat == null) return;
        if (!this._mat.HasProperty("_Color")) return;
        if (isLeaveMouse)
            this._mat.SetColor("_Color", this.selectingColor);
        else
            this._mat.SetColor("_Color", this._baseColor);
    }
	
    protected virtual void DoAction()
    {}
	
    void TouchAction()
    {
        MgAudioHelper.Click();
        DoAction();
        SetSelectedState(false);
    }
	
    void Init()
    {
        if (this.renderObject == null)
        {
            this.renderObject = this.GetComponent<Renderer>();
        }

        if (this.renderObject != null)
        {
            this._mat = this.renderObject.material;
        }
        else
        {
            this._mat = null;
        }

        if (this._mat != null && this._mat.HasProperty("_Color"))
        {
            _baseColor = this._mat.GetColor("_Color");
        }
    }
	
    protected virtual void Awake()
    {
        if (this.waitFrameBeforeInit <= 0)
        {
            this.Init();
        }
        else
        {
            StartCoroutine(
                MgCoroutineHelper.WaitThenCallback(this.waitFrameBeforeInit,
            	() =>
            	{
                    this.Init();
                })
            );
        }
    }
	
    void OnMouseDownMT()
    {
        this.SetSelectedState(true);
    }
	
    void OnMouseExitMT()
    {
        this.SetSelectedState(false);
    }
	
    void OnMouseUpAsButtonMT()
    {
        if (this._isLeaveMouse)
        {
            this.TouchAction();
        }
    }
}
