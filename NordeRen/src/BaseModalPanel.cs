/*
 * Two abstract bases for panel components: GeneralPanelShowHide leaves showing, hiding and
 * stopping a hide to subclasses and tracks a hiding flag, an ID and a name, while BaseModalPanel
 * offers empty overridable Show and Close.
 */
using UnityEngine;

namespace NordeRen
{
    public abstract class GeneralPanelShowHide : MonoBehaviour
	{
		private bool _isHiding;

		private int _id;

		private string _nameID;

		public bool IsHiding
		{
			get
			{
				return _isHiding;
			}
			protected set
			{
				_isHiding = value;
			}
		}

		public abstract void Show();

		public abstract void Hide(bool isDestroy);

		protected abstract void StopHiding();

		/// <summary>
		/// Subclasses call this when a hide finishes so that IsHiding goes back to false.
		/// </summary>
		protected void OnCompleteHide()
		{
			IsHiding = false;
		}

		public void SetID(int id)
		{
			ID = id;
		}

		public int ID
		{
			get
			{
				return _id;
			}
			protected set
			{
				_id = value;
			}
		}

		public string NameID
		{
			get
			{
				return _nameID;
			}
			set
			{
				_nameID = value;
			}
		}
	}

	public abstract class BaseModalPanel : MonoBehaviour
    {
        public int ID { get; protected set; }

        public bool IsClosing { get; protected set; }

        public virtual void Show()
        {

        }

        public virtual void Close()
        {

        }
    }
}
