using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace ShootingRange
{
    /// <summary>
    /// This class is available to hold the button constants
    /// We have elected to go with Button characters from XBox font
    /// This class assists with rendering based on button type
    /// </summary>
	public class ButtonText
	{
		/// <summary>
		/// Text tag for XButton.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string XButton = "[X]";

		/// <summary>
		/// Text tag for YButton.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string YButton = "[Y]";

		/// <summary>
		/// Text tag for AButton.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string AButton = "[A]";

		/// <summary>
		/// Text tag for BButton.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string BButton = "[B]";

		/// <summary>
		/// Text tag for Right Trigger.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string RightTrigger = "[RTRIGGER]";

		/// <summary>
		/// Text tag for Left Trigger.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string LeftTrigger = "[LTRIGGER]";


		/// <summary>
		/// Text tag for Back Button.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string Back = "[BACK]";

		/// <summary>
		/// Text tag for D-Pad.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string DPad = "[DPAD]";

		/// <summary>
		/// Text tag for Guide Button.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string Guide = "[GUIDE]";

		/// <summary>
		/// Text tag for Left Shoulder Button.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string LeftShoulder = "[LSHOULDER]";

		/// <summary>
		/// Text tag for Left Thumbstick.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string LeftThumb = "[LTHUMB]";

		/// <summary>
		/// Text tag for Right Shoulder button.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string RightShoulder = "[RSHOULDER]";

		/// <summary>
		/// Text tag for Right Thumbstick.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string RightThumb = "[RTHUMB]";

		/// <summary>
		/// Text tag for Start Button.
		/// </summary>
		/// <remarks>
		/// Using Button Text, supports ButtonType
		/// </remarks>
		public const string Start = "[START]";

		public static string[] ButtonTextItems = {
                                                     AButton
                                                     , Back
                                                     , BButton
                                                     , DPad
                                                     , Guide
                                                     , LeftShoulder
                                                     , LeftThumb
                                                     , LeftTrigger
                                                     , RightShoulder
                                                     , RightThumb
                                                     , RightTrigger
                                                     , Start
                                                     , XButton
                                                     , YButton
                                                 };

		/// <summary>
		/// ButtonType enumeration
		/// </summary>
		public enum Buttons
		{
			LeftThumbstick = 0,
			RightThumbstick = 1,
			DirectionalPad = 2,
			Back = 3,
			Guide = 4,
			Start = 5,
			X = 6,
			A = 7,
			Y = 8,
			B = 9,
			RightShoulder = 10,
			LeftShoulder = 11,
			RightTrigger = 12,
			LeftTrigger = 13,
			None = 14,
		}

		/// <summary>
		/// Default font name, used on Content.Load
		/// </summary>
		public const string ButtonFontAssetName = "XboxControllerSpriteFontHalfSize";

		/// <summary>
		/// Font loaded in LoadContent
		/// </summary>
		SpriteFont m_Font;
		public SpriteFont Font
		{
			get { return m_Font; }
		}

		/// <summary>
		/// Font height when used on screen for text display.
		/// </summary>
		public readonly float FontHeight;

		/// <summary>
		/// Public constructor for ButtonText class
		/// </summary>
		public ButtonText(ContentManager content, string spriteFontName)
		{
			// Do the member variables first
			LoadContent(content, spriteFontName);

			// We need a string array to determine the font height
			string[] tempText = new string[ButtonTextItems.Length];
			for (int Count = 0; Count < tempText.Length; ++Count)
			{
				tempText[Count] = GetFontText(ButtonTextItems[Count]);
			}
			string fullString = string.Join("", tempText);

			// Determine the fonts string height for use in the game.
			Vector2 stringSize = Font.MeasureString(fullString);
			FontHeight = stringSize.Y;
		}

		/// <summary>
		/// Loads the member font, specific to this class
		/// </summary>
		/// <remarks>
		/// Call this method if the contents need to be reloaded.
		/// </remarks>
		void LoadContent(ContentManager content, string spriteFontName)
		{
			m_Font = content.Load<SpriteFont>(spriteFontName);
		}

		/// <summary>
		/// Determines the Font Button Character based on eButtonType passed in
		/// </summary>
		/// <returns>Font Character corresponding to the button on the controller</returns>
		public string GetFontText(Buttons buttonType)
		{
			string gamepadText = "";
			switch (buttonType)
			{
				case Buttons.LeftThumbstick:
					gamepadText = " ";
					break;

				case Buttons.RightThumbstick:
					gamepadText = "\"";
					break;

				case Buttons.DirectionalPad:
					gamepadText = "!";
					break;

				case Buttons.Back:
					gamepadText = "#";
					break;

				case Buttons.Guide:
					gamepadText = "$";
					break;

				case Buttons.Start:
					gamepadText = "%";
					break;

				case Buttons.X:
					gamepadText = "&";
					break;

				case Buttons.A:
					gamepadText = "'";
					break;

				case Buttons.Y:
					gamepadText = "(";
					break;

				case Buttons.B:
					gamepadText = ")";
					break;

				case Buttons.LeftShoulder:
					gamepadText = "-";
					break;

				case Buttons.RightShoulder:
					gamepadText = "*";
					break;

				case Buttons.RightTrigger:
					gamepadText = "+";
					break;

				case Buttons.LeftTrigger:
					gamepadText = ",";
					break;

				default:
					break;
			}

			return gamepadText;
		}

		/// <summary>
		/// Determines the Font Button Character based on the string passed in
		/// </summary>
		/// <returns>Font Character corresponding to the button on the controller</returns>
		public string GetFontText(string theButton)
		{
			string gamepadText = "";
			switch (theButton)
			{
				case XButton:
					gamepadText = GetFontText(Buttons.X);
					break;

				case YButton:
					gamepadText = GetFontText(Buttons.Y);
					break;

				case AButton:
					gamepadText = GetFontText(Buttons.A);
					break;

				case BButton:
					gamepadText = GetFontText(Buttons.B);
					break;

				case RightTrigger:
					gamepadText = GetFontText(Buttons.RightTrigger);
					break;

				case LeftTrigger:
					gamepadText = GetFontText(Buttons.LeftTrigger);
					break;

				case Back:
					gamepadText = GetFontText(Buttons.Back);
					break;

				case DPad:
					gamepadText = GetFontText(Buttons.DirectionalPad);
					break;

				case Guide:
					gamepadText = GetFontText(Buttons.Guide);
					break;

				case LeftShoulder:
					gamepadText = GetFontText(Buttons.LeftShoulder);
					break;

				case LeftThumb:
					gamepadText = GetFontText(Buttons.LeftThumbstick);
					break;

				case RightShoulder:
					gamepadText = GetFontText(Buttons.RightShoulder);
					break;

				case RightThumb:
					gamepadText = GetFontText(Buttons.RightThumbstick);
					break;

				case Start:
					gamepadText = GetFontText(Buttons.Start);
					break;

				default:
					break;
			}

			return gamepadText;
		}
	}
}
