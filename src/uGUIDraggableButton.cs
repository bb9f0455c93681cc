/*
 * Makes a uGUI Button draggable. Drag start records the pointer's offset in the parent rectangle,
 * raises OnDragBegin and draws the button on top. Drag updates keep that offset, and drag end
 * raises OnDrop. Clicks are ignored during an active drag.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class uGUIDraggableButton : Button, IBeginDragHandler , IDragHandler, IEndDragHandler
{
		public bool dragEnabled = true;
		/// <summary>
		/// Set only after a drag actually starts, it gates OnDrag, OnEndDrag and click suppression.
		/// </summary>
		private bool dragON = false;
		
		private UnityEvent _onDrop = new UnityEvent();

		public UnityEvent OnDrop{
			get{return _onDrop;}
			set{_onDrop = value;}
		}

		private UnityEvent _onDragBegin = new UnityEvent();
		
		public UnityEvent OnDragBegin{
			get{return _onDragBegin;}
			set{_onDragBegin = value;}
		}

		public RectTransform rectParent;
		Vector2 dragOffset;

		RectTransform _transform;
			
		protected override void Start(){
			base.Start();
			_transform = GetComponent<RectTransform>();
		}
				
		public override void OnPointerClick (PointerEventData eventData){
			if (dragON)
				return;
			base.OnPointerClick(eventData);
		}
		
		public void OnBeginDrag(PointerEventData eventData){
			if (!dragEnabled || !this.IsInteractable())
				return;	


			if (rectParent == null) {			
				// With no parent rect assigned, the enclosing Canvas's RectTransform becomes the
				// coordinate space.
				rectParent = this.GetComponentInParent<Canvas>().GetComponent<RectTransform>();				
			}


			if(OnDragBegin != null)
				OnDragBegin.Invoke();			

			Vector2 locPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectParent,eventData.position,UnityEngine.Camera.main,out locPos);
			
			// Keeps the grab point under the pointer: a pointer at (50,20) on a button at (40,0)
			// stores (10,20).
			dragOffset = locPos - (Vector2)_transform.localPosition;
			
			_transform.SetAsLastSibling();
			
			dragON = true;
		}
		
		public void OnDrag(PointerEventData eventData){
			if(dragON){
				
				Vector2 locPos;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(rectParent,eventData.position,UnityEngine.Camera.main,out locPos);
				
				_transform.localPosition  = new Vector3(locPos.x - dragOffset.x, locPos.y- dragOffset.y, 0);
				
			}
		}
		
		public void OnEndDrag(PointerEventData eventData){
			
			if(dragON){
				dragON = false;
				
				if(OnDrop != null)
					OnDrop.Invoke();				
			}
				
		}
		
		
		
}
