/*
 * Prepares a text edit for watermark display: its edit line blinks, starts with empty text and
 * shows the given watermark. HideKeyboard hides the platform's soft input through the edit's game.
 */
using System;
using Monosyne;
using Monosyne.Scene.V2;
using Monosyne.Scene.V2.Widgets;
using Monosyne.Utils;
using XLog;

namespace SYDENOR.Common.UI.Controls {
	public class WatermarkBehavior: IDisposable {
		private readonly AbstractTextEdit _textEdit;
		private readonly string _watermark;

		private bool _isEditing;

		public WatermarkBehavior(AbstractTextEdit textEdit, string watermark) {
			_textEdit = textEdit;
			_textEdit.EditedLine.Mode = EditedLineMode.Blink;
			_textEdit.EditedLine.Text = String.Empty;
			_textEdit.EditedLine.Watermark = watermark;
			_watermark = watermark;
		}

		public bool IsEditing {
			get {
				return _isEditing;
			}
		}

		public void HideKeyboard() {
			_textEdit.Game.Platform.SoftInput.Hide();
		}

		public void Dispose() {
		}
	}
}
