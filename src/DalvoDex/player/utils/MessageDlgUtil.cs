/*
 * Thin wrappers over MessageBox.Show. Each fixes the buttons (OK, or Yes/No) and the icon
 * (warning, error or information), so callers only pass the text. The overloads without a caption
 * use owner.Text, which shows the owning control's title, so they need a non-null owner.
 * ShowInfoMessage(message, caption) is the only one shown with no owner. The confirm variants
 * return the DialogResult so the caller can branch on Yes or No.
 */
using System;
using System.Windows.Forms;

namespace DalvoDex.player.utils
{
	public class MessageDlgUtil
	{
		public static void ShowWarningMessage(Control owner, String message, String caption)
		{
			MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static void ShowWarningMessage(Control owner, String message)
		{
			MessageBox.Show(owner, message, owner.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static DialogResult ShowConfirmMessage(Control owner, String message, String caption)
		{
			// Confirmation uses the warning icon; ShowConfirmInfoMessage is the same Yes/No prompt
			// with the information icon.
			return MessageBox.Show(owner, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
		}

		public static DialogResult ShowConfirmMessage(Control owner, String message)
		{
			return MessageBox.Show(owner, message, owner.Text , MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
		}

		public static DialogResult ShowConfirmInfoMessage(Control owner, String message, String caption)
		{
			return MessageBox.Show(owner, message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
		}

		public static void ShowErrorMessage(Control owner, String message)
		{
			MessageBox.Show(owner, message, owner.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ShowErrorMessage(Control owner, String message, String caption)
		{
			MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ShowInfoMessage(String message, String caption)
		{
			MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static void ShowInfoMessage(Control owner, String message, String caption)
		{
			MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static void ShowInfoMessage(Control owner, String message)
		{
			MessageBox.Show(owner, message, owner.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
    
	}
}
