/*
 * Static helpers used across the app: packing a list of byte arrays into one BinaryFormatter blob
 * and back, reading a stream to its end into a byte array, checking several strings for null or
 * empty, reading the device ID, and building and installing color themes as Xamarin.Forms resource
 * dictionaries. Both ApplyTheme overloads and TestTheme change
 * Application.Current.Resources.MergedDictionaries, so Application.Current must already be set
 * when they run. GetDefaultTheme builds the built-in palette for ApplyTheme(ResourceDictionary).
 * ApplyTheme(List<StyleDTO>) first turns snake_case names into resource keys through
 * ThemeNameMapping. DeserializeByteArrays reads what SerializeByteArrays writes, and both return
 * null when given null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Xamarin;
using Xamarin.Forms;

namespace ProMISe.Custom
{
	static class Util
	{
		/// <summary>
		/// Prefix of a data URL whose payload is base64 JPEG data.
		/// </summary>
		static readonly string Base64ImageUrlJpegTypeString = "data:image/jpeg;base64,";

		/// <summary>
		/// Maps snake_case style names from StyleDTO.Style to the resource keys that
		/// GetDefaultTheme uses; a name missing here makes ApplyTheme(List&lt;StyleDTO&gt;) throw
		/// KeyNotFoundException.
		/// </summary>
		static readonly Dictionary<string, string> ThemeNameMapping = new Dictionary<string, string>()
		{
			{ "page_background_color", "PageBackgroundColor" },
			{ "navigation_bar_color", "NavigationBarColor" },
			{ "main_button_color", "MainButtonColor" },
			{ "main_button_text_color", "MainButtonTextColor" },
			{ "main_button_icon_background_color", "MainButtonIconBackgroundColor" },
			{ "option_bar_color", "OptionBarColor" },
			{ "option_bar_draft_counter_text_color", "OptionBarDraftCounterTextColor" },
			{ "option_bar_queue_counter_text_color", "OptionBarQueueCounterTextColor" },
			{ "clock_page_background_color", "ClockPageBackgroundColor" },
			{ "clock_background_color", "ClockBackgroundColor" },
			{ "clock_frame_color", "ClockFrameColor" },
			{ "clock_picker_text_color", "ClockPickerTextColor" },
			{ "clock_picker_text_selected_color", "ClockPickerTextSelectedColor" },
			{ "clock_picker_color", "ClockPickerColor" },
			{ "description_page_background_color", "DescriptionPageBackgroundColor" },
			{ "description_editor_text_color", "DescriptionEditorTextColor" },
			{ "description_editor_background_color", "DescriptionEditorBackgroundColor" },
			{ "tree_page_background_color", "TreePageBackgroundColor" },
			{ "tree_available_background_color", "TreeAvailableBackgroundColor" },
			{ "tree_available_button_color", "TreeAvailableButtonColor" },
			{ "tree_selected_background_color", "TreeSelectedBackgroundColor" },
			{ "tree_selected_button_color", "TreeSelectedButtonColor" },
			{ "cancel_button_text_color", "CancelButtonTextColor" },
			{ "cancel_button_color", "CancelButtonColor" },
			{ "apply_button_text_color", "ApplyButtonTextColor" },
			{ "apply_button_color", "ApplyButtonColor" },
		};

		/// <summary>
		/// Restricts deserialization to List&lt;byte[]&gt; and byte[]; any other type name, or one
		/// that Type.GetType cannot resolve and so returns null for, throws SerializationException.
		/// </summary>
		sealed class ByteArrayListBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				var type = Type.GetType(typeName + ", " + assemblyName);
				if (type == typeof(List<byte[]>) || type == typeof(byte[]))
				{
					return type;
				}
				throw new SerializationException("Unexpected type: " + typeName);
			}
		}

		public static byte[] SerializeByteArrays(List<byte[]> byteArrays)
		{
			if (byteArrays == null)
			{
				return null;
			}

			using (MemoryStream memoryStream = new MemoryStream())
			{
				var formatter = new BinaryFormatter();
				formatter.Serialize(memoryStream, byteArrays);
				return memoryStream.ToArray();
			}
		}

		public static List<byte[]> DeserializeByteArrays(byte[] bytes)
		{
			if (bytes == null)
			{
				return null;
			}

			using (MemoryStream memoryStream = new MemoryStream())
			{
				var formatter = new BinaryFormatter();
				formatter.Binder = new ByteArrayListBinder();
				memoryStream.Write(bytes, 0, bytes.Length);
				// Write leaves the position at the end of the stream, so it is rewound before
				// Deserialize reads from the start.
				memoryStream.Seek(0, SeekOrigin.Begin);
				var result = formatter.Deserialize(memoryStream);
				// The cast throws InvalidCastException if the blob's root is a bare byte[], which
				// the binder still admits.
				return (List<byte[]>)result;
			}
		}

		public static string GetDeviceId()
		{
			return App.DeviceStrings.GetDeviceId();
		}

		/// <summary>
		/// Reads from the current position until Read returns 0, copying only the bytes read on
		/// each pass; a 40,000-byte stream comes in chunks of 16,384, 16,384 and 7,232. The input
		/// stream is left open.
		/// </summary>
		public static byte[] ReadFully(Stream input)
		{
			byte[] buffer = new byte[16 * 1024];
			using (MemoryStream ms = new MemoryStream())
			{
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, read);
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Returns true at the first null or empty string, and false when there is none, including
		/// when called with no arguments.
		/// </summary>
		public static bool AnyStringIsNullOrEmpty(params string[] strings)
		{
			for (int stringsIndex = 0; stringsIndex < strings.Length; stringsIndex++)
			{
				if (string.IsNullOrEmpty(strings[stringsIndex])) return true;
			}
			return false;
		}

		public static ResourceDictionary GetDefaultTheme()
		{
			var defaultTheme = new ResourceDictionary
			{
				{ "PageBackgroundColor", Color.White },
				{ "NavigationBarColor", Color.FromHex("#2196F3") },
				{ "MainButtonColor", Color.LightGray },
				{ "MainButtonTextColor", Color.Black },
				{ "MainButtonIconBackgroundColor", Color.FromHex("#005da1") },
				{ "OptionBarColor", Color.FromHex("2196F3") },
				{ "OptionBarDraftCounterTextColor", Color.White },
				{ "OptionBarQueueCounterTextColor",  Color.White },
				{ "ClockPageBackgroundColor", Color.White },
				{ "ClockBackgroundColor", Color.White },
				{ "ClockFrameColor", Color.White },
				{ "ClockPickerTextColor", Color.DarkGray },
				{ "ClockPickerTextSelectedColor", Color.Black },
				{ "ClockPickerColor", Color.White },
				{ "DescriptionPageBackgroundColor", Color.White },
				{ "DescriptionEditorTextColor", Color.Black },
				{ "DescriptionEditorBackgroundColor", Color.White },
				{ "TreePageBackgroundColor", Color.White },
				{ "TreeAvailableBackgroundColor", Color.White },
				{ "TreeAvailableButtonColor", Color.LightGray },
				{ "TreeSelectedBackgroundColor", Color.FromHex("#F5F5F5") },
				{ "TreeSelectedButtonColor", Color.LightGray },
				{ "CancelButtonTextColor", Color.FromHex("#005da1") },
				{ "CancelButtonColor", Color.Transparent },
				{ "ApplyButtonTextColor", Color.FromHex("#005da1") },
				{ "ApplyButtonColor", Color.Transparent },
			};
			
			return defaultTheme;
		}

		/// <summary>
		/// Clearing first leaves the given theme as the only merged dictionary, so keys from an
		/// earlier theme cannot linger.
		/// </summary>
		public static void ApplyTheme(ResourceDictionary theme)
		{
			Application.Current.Resources.MergedDictionaries.Clear();
			Application.Current.Resources.MergedDictionaries.Add(theme);
		}

		/// <summary>
		/// Replaces all merged dictionaries with one that sets only NavigationBarColor, so no
		/// merged dictionary supplies the other theme keys any more.
		/// </summary>
		public static void TestTheme()
		{
			var testTheme = new ResourceDictionary
			{
				{ "NavigationBarColor", Color.Red },
			};
			{
				Application.Current.Resources.MergedDictionaries.Clear();
				Application.Current.Resources.MergedDictionaries.Add(testTheme);
			}
		}

		public static void ApplyTheme(List<StyleDTO> styles)
		{
			var converter = new ColorTypeConverter();
			
			// Duplicate Style names make ToDictionary throw ArgumentException before anything is
			// applied.
			var styleNamesAndValues = styles.ToDictionary(style => style.Style, style => style.Value);

			var theme = new ResourceDictionary();
			foreach(var styleNameAndValue in styleNamesAndValues)
			{
				theme.Add(ThemeNameMapping[styleNameAndValue.Key], styleNameAndValue.Value);
			}

			// Unlike ApplyTheme(ResourceDictionary), this does not clear the existing merged
			// dictionaries and adds the theme beside them. For example, Style
			// "cancel_button_color" lands under the key "CancelButtonColor".
			Application.Current.Resources.MergedDictionaries.Add(theme);
		}
	}
}
