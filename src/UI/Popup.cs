/*
 * Base for popups that end with an OperationResult<T>: the close button, OnBackButton, Cancel,
 * DoClose and Accept without OnAccept all raise Close, and the handler added in the constructor
 * then cancels CloseToken.
 */
using System;
using System.Threading;
using Monosyne.Scene.V2.Widgets;
using Monosyne.Scene.V2;
using Core;
using Monosyne.Content;

namespace SYDENOR.Common.UI
{
	public class Popup<T> : UIControl, ICancallable, IAcceptable
	{
		public Action OnAccept;
		public bool SkipRegistrationInNavigationStack { get; set; }

		protected CancellationToken CloseToken
		{
			get { return _closeTokenSource.Token; }
		}

		private readonly CancellationTokenSource _closeTokenSource = new CancellationTokenSource();
		/// <summary>
		/// The no-op initial handler keeps Close from ever being null, and handlers subscribed
		/// later run after the cancel handler, so they see CloseToken already cancelled.
		/// </summary>
		public event Action<OperationResult<T>> Close = v => { };

		protected Popup(SceneObject rootSceneObject, IHierarchicContentManager contentManager)
			: base(rootSceneObject, contentManager)
		{
			if (string.IsNullOrEmpty(_sceneObject.Id))
			{
				_sceneObject.Id = GetType().Name;
			}
			// Whatever closes the popup cancels CloseToken.
			Close += result => _closeTokenSource.Cancel();
		}

		protected void HandleCloseButton(Button button)
		{
			button.Clicked += () =>
			{
				Close(new OperationResult<T>());
			};
		}

		protected virtual void OnBackButton()
		{
			Close(new OperationResult<T>());
		}

		public void DoClose(T result)
		{
			Close(new OperationResult<T>(result));
		}

		public void Cancel()
		{
			OnBackButton();
		}

		public virtual void Accept()
		{
			var none = default(T);
			// With no OnAccept, default(T) picks the outcome: a null default (reference or
			// nullable T) cancels, while a value type such as int closes with 0.
			if (OnAccept != null)
			{
				OnAccept.Invoke();
			}
			else if (none == null)
			{
				Cancel();
			}
			else
			{
				DoClose(none);
			}
		}

		public virtual void OnShow()
		{
			
		}
	}
}
