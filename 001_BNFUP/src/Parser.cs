using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using BNFUP.Exceptions;
using BNFUP.Properties;

namespace BNFUP
{
	/// <summary>
	/// This class is a utility class used for parsing the rule syntax. It is basically a reading buffer with the following
	/// characteristics:
	///		- It can be moved forward or backward (although backward operations are more as a last resort than a standard feature)
	///		- all data not yet consumed is available for inspection through the contained methods
	///		- It can operate in a case sensitive or case insensitive manner
	///		- It provides a memento like feature for retrieving a previous state (which is to be compared to past savepoints in SQL)
	///		- It has a central error handling feature that can throw the different error messages for the different parsing errors
	/// </summary>
	public class Parser
	{
		private int				_line;
		private int				_position;
		private string			_data;
		/// <summary>
		/// Each bookmark holds the line as Key and the character index as Value. Every SavePosition
		/// must be matched by exactly one RestorePosition or DiscardSavePoint, because popping an
		/// empty stack throws InvalidOperationException.
		/// </summary>
		private Stack<KeyValuePair<int, int>> _bookmarks = new Stack<KeyValuePair<int, int>>();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="rdr">The TextReader object from which we need to read the input stream</param>
		public Parser(TextReader rdr)
		{
			// We read the complete stream
			_data = rdr.ReadToEnd();
			// Empty input is rejected before any reading, so the buffer always holds at least one
			// character past this point.
			if(string.IsNullOrEmpty(_data))
				throw new EndOfCodeException();

			// Then we initialize the buffer
			_line = 1;
			_position = 0;
			// Leading whitespace is skipped first, so input made only of whitespace also raises
			// EndOfCodeException.
			SkipWhitespaces();
			if(EOF)
				throw new EndOfCodeException();
		}

		/// <summary>
		/// Gets or sets the case sensitivity of the input stream. If set to true, the output stream is case sensitive
		/// </summary>
		public bool CaseSensitive
		{
			get; set;
		}

		/// <summary>
		/// Gets a value whether the end of the input stream is reached or not
		/// </summary>
		public bool EOF
		{
			// True once the position reaches or passes the buffer length.
			get { return _data.Length <= _position; }
		}

		/// <summary>
		/// Store the current position in the stream to be retrieved afterwards.
		/// </summary>
		public void SavePosition()
		{
			_bookmarks.Push(new KeyValuePair<int, int>(_line, _position));
		}

		/// <summary>
		/// Retrieve the last savepoint that was saved
		/// </summary>
		public void RestorePosition()
		{
			var kpv = _bookmarks.Pop();
			_line = kpv.Key;
			_position = kpv.Value;
		}

		/// <summary>
		/// Throws away the last savepoint made and returns all the text in between
		/// </summary>
		/// <returns>The text that was between the last savepoint made</returns>
		public string DiscardSavePoint()
		{
			var kpv = _bookmarks.Pop();
			// Savepoint at index 10 with the position now at 17 returns the 7 characters starting
			// at index 10.
			string s = _data.Substring(kpv.Value, _position - kpv.Value);
			// Whitespace is trimmed at both ends: Parse skips whitespace after each token, so the
			// position already sits past it, and a character set reads with GetNext, which leaves
			// the whitespace after it to start the next savepoint's text.
			return s.Trim();
		}

		/// <summary>
		/// Try parsing a string without returning an error
		/// </summary>
		/// <param name="token">The token that needs to be parsed</param>
		/// <returns>a bool stating whether the token is available at the current position (true) or not (false)</returns>
		public bool TryParse(string token)
		{
			// Whitespace is skipped even when the result is false, so a failed try still moves the
			// position forward.
			SkipWhitespaces();
			if(EOF)
				return false;
			return _data.Substring(_position)
						.StartsWith(token, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Try a regular expression without returning an error
		/// </summary>
		/// <param name="rex">The regular expression to be tried in the format that is accepted by .Net</param>
		/// <returns>A bool where TRUE states the regular expression has been found and FALSE when it has not</returns>
		/// <remarks>
		/// This regular expression is matched against the remaining part of the input stream starting at the current position.
		/// Use the ^ to make sure the match must start at the current position.
		/// </remarks>
		public bool TryRegex(string rex)
		{
			if(EOF)
				return false;
			// No whitespace is skipped here, unlike TryParse. A pattern without ^ can match
			// anywhere in the rest of the input.
			Regex r = new Regex(rex, CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
			return r.IsMatch(_data.Substring(_position));
		}

		/// <summary>
		/// Parse the given token and return an error if it can't
		/// </summary>
		/// <param name="token">The token that needs to be parsed</param>
		/// <exception cref="BNFUP.Exceptions.EndOfCodeException"></exception>
		/// <exception cref="BNFUP.Exceptions.InvalidTokenException"></exception>
		/// <remarks>
		/// This token is matched literally against the current position of the input stream, meaning the token must
		/// start at the current position else it will not be matched.
		/// </remarks>
		public void Parse(string token)
		{
			SkipWhitespaces();
			if(EOF)
				throw new EndOfCodeException();
			if(!TryParse(token))
				throw new InvalidTokenException(token, _line, _position, Resources.ERR_TOKENNM);
			// The position moves by the length of the requested token, not by the length of the
			// matched input.
			_position += token.Length;
			SkipWhitespaces();
		}

		/// <summary>
		/// Gets the next character that matches a given regular expression and returns it
		/// </summary>
		/// <param name="rex">The regular expression against that the next character must match</param>
		/// <returns>The next character as a string</returns>
		/// <exception cref="BNFUP.Exceptions.EndOfCodeException"></exception>
		/// <exception cref="BNFUP.Exceptions.NotMatchingCharacterException"></exception>
		/// <remarks>
		/// The regular expression is matched against the remaining part of the input stream starting at the current position.
		/// Use the ^ to make sure the match must start at the current position.
		/// </remarks>
		public string GetNext(string rex)
		{
			if(EOF)
				throw new EndOfCodeException();
			if(!TryRegex(rex))
				throw new NotMatchingCharacterException(_line, _position);
			// Only one character is consumed, whatever the regex matched. Whitespace is not
			// skipped afterwards, so callers can read adjacent characters one at a time.
			string s = _data.Substring(_position, 1);
			_position++;
			return s;
		}

		/// <summary>
		/// Throws a syntax error exception at this time
		/// </summary>
		/// <exception cref="BNFUP.Exceptions.CodeSyntaxErrorException"></exception>
		public void ThrowSyntaxException()
		{
			throw new CodeSyntaxErrorException(_line, _position);
		}

		/// <summary>
		/// Skips all whitespaces at the current position of the input stream
		/// </summary>
		public void SkipWhitespaces()
		{
			while(_position < _data.Length && Char.IsWhiteSpace(_data, _position))
			{
				// Only '\n' advances the line count, so "\r\n" counts as one line. Lines inside
				// consumed tokens are not counted.
				if(_data[_position] == '\n')
					_line++;
				_position++;
			}
		}
	}
}
