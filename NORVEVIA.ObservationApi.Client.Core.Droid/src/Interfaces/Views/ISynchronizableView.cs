using System;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	/// <summary>
	/// Defines a contract for a synchronizable view.
	/// </summary>
	public interface ISynchronizableView
	{
		/// <summary>
		/// Gets the user identifier.
		/// </summary>
		/// <value>
		/// The user identifier.
		/// </value>
		string UserId { get; }

		/// <summary>
		/// Creates a synchronisation dialog.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <param name="message">The message.</param>
		/// <param name="cancelAction">The cancel action.</param>
		/// <returns>ISynchronisationDialog</returns>
		ISynchronisationDialog CreateSynchronisationDialog(string title, string message, Action cancelAction);

		/// <summary>
		/// Shows the unable to synchronize.
		/// </summary>
		/// <param name="message">The message.</param>
		void ShowUnableToSynchronize(string message);

		/// <summary>
		/// Shows the error dialog.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <param name="message">The message.</param>
		/// <param name="buttonText">The button text.</param>
		/// <param name="okButtonAction">The ok button action.</param>
		void ShowErrorDialog(string title, string message, string buttonText, Action okButtonAction = null);

		/// <summary>
		/// Backs to login screen.
		/// </summary>
		void BackToLoginScreen();
	}
}
