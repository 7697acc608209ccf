/*
 * Base for simple text parsers that work on one string with a shared cursor. SetData loads the
 * text, resets the cursor and, on first use, builds a static folding table. Subclasses implement
 * parse using the protected readers, which advance pos as they consume input. The readers report
 * failure through their return value, or through a -1 or NaN result. The assure helpers turn a
 * failed check into an ArgumentException that includes the text around the cursor.
 */
using UnityEngine;
using System;

public abstract class PacketParser
{
	/// <summary>
	/// Read position within packetData. Every reader starts at it and moves it forward.
	/// </summary>
	protected int pos = 0;
	protected string packetData = "";
	/// <summary>
	/// Static, so all parsers share one table. It is built on the first SetData call, which must
	/// happen before any reader that folds characters.
	/// </summary>
	protected static char[] charMap = null;

	public abstract bool parse();

	public void SetData(string data)
	{
		pos = 0;
		packetData = data;
		if (charMap == null)
		{
			charMap = new char[256];
			for (int i = 0; i < 256; i++)
			{
				if (i >= 97 && i <= 122)
				{
					// Lowercase ASCII becomes uppercase, for example 'b' (98) maps to 98 - 97 + 65
					// = 66, which is 'B'.
					charMap[i] = (char)(i - 97 +  65);
				}
				else if (i == 9 || i == 10 || i == 13) //tab or newline
				{
					charMap[i] = ' ';
				}
				else 
				{
					charMap[i] = (char)i;
				}
			}
		}
	}

	protected bool peek(out char c)
	{
		c = ' ';
		if (pos >= packetData.Length) { return false; }
		c = packetData[pos];
		return true;
	}

	protected bool expect(string text)
	{
		int start = pos;
		// Only the data character is folded, so text must be written in uppercase. For example,
		// expect("ABC") matches "abc", but expect("abc") does not match "ABC".
		foreach (char c in text)
		{
			// A character matches either exactly or after case folding; characters at 256 or above
			// must match exactly. On a mismatch pos goes back to where the text began.
			if (pos >= packetData.Length || (c != packetData[pos] && packetData[pos] < 256 && c != charMap[packetData[pos]]))
			{
				pos = start;
				return false;
			}
			pos++;
		}
		return true;
	}

	/// <summary>
	/// Stops before the line break without consuming it. Even when it returns false for a blank
	/// line, pos has still moved past the spaces.
	/// </summary>
	protected bool getLine(out string text)
	{
		text = "";
		while (pos < packetData.Length && packetData[pos] != '\n' && packetData[pos] != '\r')
		{
			text = text + packetData[pos++];
		}
		text = text.Trim();
		return text.Length > 0;
	}

	/// <summary>
	/// The until character is left unconsumed at pos, so the caller must step over it itself.
	/// </summary>
	protected bool getString(char until, out string text)
	{
		text = "";
		while (pos < packetData.Length && packetData[pos] != until)
		{
			text = text + packetData[pos++];
		}
		text = text.Trim();
		return text.Length > 0;
	}

	protected bool getStringEquiv(char until, out string text)
	{
		text = "";
		while (pos < packetData.Length && packetData[pos] != until)
		{
			// Folds through charMap; characters at 256 or above are kept as they are.
			text = text + (packetData[pos] < 256 ? charMap[packetData[pos]] : packetData[pos]);
			pos++;
		}
		text = text.Trim();
		return text.Length > 0;
	}

	protected bool getStringEquiv(char until, char altUntil, out string text)
	{
		text = "";
		while (pos < packetData.Length && packetData[pos] != until && packetData[pos] != altUntil)
		{
			text = text + (packetData[pos] < 256 ? charMap[packetData[pos]] : packetData[pos]);
			pos++;
		}
		text = text.Trim();
		return text.Length > 0;
	}

	/// <summary>
	/// A sign is consumed even if no digits follow. In that case v is -1 and the result is false.
	/// </summary>
	protected bool getInt(out int v)
	{
		bool sign = false;
		bool success = false;
		v = 0;
		if (pos < packetData.Length && packetData[pos] == '-')
		{
			sign = true;
			pos++;
		}
		else if (pos < packetData.Length && packetData[pos] == '+')
		{
			pos++;
		}
		while (pos < packetData.Length && packetData[pos] >= '0' && packetData[pos] <= '9')
		{
			v = 10 * v + packetData[pos++] - '0';
			success = true;
		}
		if (sign)
			v = -v;
		if (!success)
			v = -1;
		return success;
	}

	/// <summary>
	/// Accepts either '.' or ',' as the decimal mark. For example, "-1,5e2" reads 1, then .5 giving
	/// 1.5, then exponent 2 giving 150, and the sign makes it -150.
	/// </summary>
	protected bool getFloat(out float v)
	{
		bool sign = false;
		bool success = false;
		int i = 0;
		int power = 0;
		v = 0f;
		if (pos < packetData.Length && packetData[pos] == '-')
		{
			sign = true;
			pos++;
		}
		else if (pos < packetData.Length && packetData[pos] == '+')
		{
			pos++;
		}
		while (pos < packetData.Length && packetData[pos] >= '0' && packetData[pos] <= '9')
		{
			v = 10f * v + (packetData[pos++] - '0');
			success = true;
		}
		if (pos < packetData.Length && (packetData[pos] == '.' || packetData[pos] == ','))
		{
			pos++;
			float f = .1f;
			while (pos < packetData.Length && packetData[pos] >= '0' && packetData[pos] <= '9' && i < 128)
			{
				v += f * (packetData[pos++] - '0');
				f *= .1f;
				success = true;
			}
		}
		// success is required before an exponent is accepted
		if (success && pos + 1 < packetData.Length && (packetData[pos] == 'E' || packetData[pos] == 'e') && (packetData[pos + 1] == '+' || packetData[pos + 1] == '-' || (packetData[pos + 1] >= '0' && packetData[pos + 1] <= '9')))
		{
			pos++;
			// success is replaced by the exponent's result. For example, "3e+" consumes the '+'
			// and finds no digits, so the value becomes NaN and the method returns false.
			success = this.getInt(out power);
			v *= Mathf.Pow(10f, power);
		}

		if (sign)
			v = -v;
		if (!success)
			v = float.NaN;
		return success;
	}

	protected bool getVector3(out Vector3 v)
	{
		float x = 0f, y = 0f, z = 0f;
		// Evaluation stops at the first failure, so later components stay 0 and pos remains
		// wherever parsing stopped.
		bool success = true && getFloat(out x) && expect(",") && getFloat(out y) && expect(",") && getFloat(out z);
		v = new Vector3(x, y, z);
		return success;
	}

	protected void skip()
	{
		// Skips newlines as well as spaces and tabs, unlike skipInLine.
		while (pos < packetData.Length && (packetData[pos] == ' ' || packetData[pos] == '\t' || packetData[pos] == '\n' || packetData[pos] == '\r'))
		{
			pos++;
		}
	}

	protected void skipInLine()
	{
		while (pos < packetData.Length && (packetData[pos] == ' ' || packetData[pos] == '\t'))
		{
			pos++;
		}
	}

	/// <summary>
	/// Assures that there is a newline or EOF at the current position, and skips all following newlines.
	/// </summary>
	protected void newline()
	{
		bool foundN = false;
		skipInLine();
		while (pos < packetData.Length && (packetData[pos] == '\n' || packetData[pos] == '\r'))
		{
			foundN = true;
			pos++;
		}
		assure("newline", foundN);
	}

	/// <summary>
	/// Does nothing on success. On failure it throws, with up to 15 characters on either side of
	/// pos. For example, at pos 20 it shows indices 5 to 34, with "&gt;&gt;&gt;" before index 19
	/// and "&lt;&lt;&lt;" after index 21.
	/// </summary>
	protected void assure(string what, bool result)
	{
		if (!result)
		{
			string dump = "";
			for (int i = Math.Max(0, pos - 15); i < Math.Min(packetData.Length, pos + 15); i++)
			{
				if (i == pos - 1)
				{
					dump += ">>>";
				}
				dump += packetData[i];
				if (i == pos + 1)
				{
					dump += "<<<";
				}
			}
			throw new ArgumentException("Failed to parse data at position " + pos + ". Expected " + what + " around here: " + dump);
		}
	}

	protected void assureExpect(string text)
	{
		assure(text, expect(text));
	}

	protected void assureExpectChars(string text, string altText)
	{
		// The second try starts at the same position because expect rewinds on failure. The error
		// message names only text.
		assure(text, expect(text) || expect(altText));
	}
}
