/*
 * Stores named string, integer and double values for a symbol and converts them to and from an
 * extended-data result buffer. Callers fill the three dictionaries through the setters, or by
 * reading a buffer, and then read values back through the getters, which return a supplied default
 * for absent keys. WriteBuffer emits an optional application-name record and then key/value record
 * pairs. ReadBuffer finds one matching application block in a buffer and decodes the pairs that
 * follow it. Booleans have no dictionary of their own and share the integer dictionary as 0 or 1.
 */
using System.Collections.Generic;
using Valrolio.Quavirel.DatabaseServices;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using System;
using System.Linq;

namespace EVNETO.Common.Symbol
{
	public class SymbolXDataIO
	{
		/// <summary>
		/// Each value type has its own dictionary, so the same key can hold a string, an integer
		/// and a double at once.
		/// </summary>
		private readonly IDictionary<string, string> _stringValues;

		private readonly IDictionary<string, int> _intValues;

		private readonly IDictionary<string, double> _doubleValues;

		public string AppName { get; set; }

		public SymbolXDataIO()
		{
			_stringValues = new Dictionary<string, string>();
			_intValues = new Dictionary<string, int>();
			_doubleValues = new Dictionary<string, double>();
		}

		public void SetAsString(string key, string value)
		{
			if (_stringValues.ContainsKey(key))
			{
				_stringValues[key] = value;
			}
			else
			{
				_stringValues.Add(key, value);
			}
		}

		public void SetAsInt(string key, int value)
		{
			if (_intValues.ContainsKey(key))
			{
				_intValues[key] = value;
			}
			else
			{
				_intValues.Add(key, value);
			}
		}

		public void SetAsDouble(string key, double value)
		{
			if (_doubleValues.ContainsKey(key))
			{
				_doubleValues[key] = value;
			}
			else
			{
				_doubleValues.Add(key, value);
			}
		}

		/// <summary>
		/// Shares keys with SetAsInt, so writing a bool overwrites any integer stored under the
		/// same key, and the reverse.
		/// </summary>
		public void SetAsBool(string key, bool value)
		{
			int value2 = (value ? 1 : 0);
			if (_intValues.ContainsKey(key))
			{
				_intValues[key] = value2;
			}
			else
			{
				_intValues.Add(key, value2);
			}
		}

		public string GetAsString(string key, string defaultValue)
		{
			if (!_stringValues.ContainsKey(key))
			{
				return defaultValue;
			}
			return _stringValues[key];
		}

		public int GetAsInt(string key, int defaultValue)
		{
			if (!_intValues.ContainsKey(key))
			{
				return defaultValue;
			}
			return _intValues[key];
		}

		public double GetAsDouble(string key, double defaultValue)
		{
			if (!_doubleValues.ContainsKey(key))
			{
				return defaultValue;
			}
			return _doubleValues[key];
		}

		public bool GetAsBool(string key, bool defaultValue)
		{
			if (!_intValues.ContainsKey(key))
			{
				return defaultValue;
			}
			// Any nonzero integer reads as true, so a value of 5 set through SetAsInt returns true
			// here.
			if (_intValues[key] != 0)
			{
				return true;
			}
			return false;
		}

		public bool WriteBuffer(ResultBuffer buffer, bool withAppName = true)
		{
			if (buffer == null)
			{
				return false;
			}
			// When withAppName is false, the pairs are appended without a header, so the caller
			// must already have written the application-name record for ReadBuffer to find them.
			if (withAppName)
			{
				XDataUtility.Add(buffer, DxfCode.ExtendedDataRegAppName, AppName);
			}
			// Each entry becomes two records: the key as a string, then the value. Integers come
			// first, then strings, then doubles.
			foreach (KeyValuePair<string, int> intValue in _intValues)
			{
				XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, intValue.Key);
				XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger32, intValue.Value);
			}
			foreach (KeyValuePair<string, string> stringValue in _stringValues)
			{
				XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, stringValue.Key);
				XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, stringValue.Value);
			}
			foreach (KeyValuePair<string, double> doubleValue in _doubleValues)
			{
				XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, doubleValue.Key);
				XDataUtility.Add(buffer, DxfCode.ExtendedDataReal, doubleValue.Value);
			}
			return true;
		}

		public bool ReadBuffer(ResultBuffer buffer)
		{
			if (buffer == null)
			{
				return false;
			}
			TypedValue[] array = buffer.AsArray();
			if (array.Length < 1)
			{
				SystemManager.Instance.LOGGER.Error("AppName(ClassName)に該当するレコードが存在しない");
				return false;
			}
			// The numeric codes are DXF extended-data group codes: 1001 is the application name,
			// 1000 a string, 1040 a real and 1071 a 32-bit integer.
			if (!array.Any((TypedValue x) => x.TypeCode == 1001))
			{
				SystemManager.Instance.LOGGER.ErrorFormat("AppName(ClassName)レコードの型不正 : code={0}", array[0].TypeCode);
				return false;
			}
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].TypeCode != 1001)
				{
					continue;
				}
				string text = array[i].Value.ToString();
				// With no AppName set, any name in the factory's symbol list is accepted.
				// Otherwise only a case-insensitive match is accepted. The first accepted block is
				// the only one decoded.
				if (string.IsNullOrEmpty(AppName) ? !PageObject.PageObjectFactory.SymbolXDataNames.Contains(text) : string.Compare(AppName, text, ignoreCase: true) != 0)
				{
					continue;
				}
				AppName = text;
				// Reads the records in pairs, starting after the name. The bound j < Length-1
				// drops a trailing unpaired record. For example, [1001 A, 1000 w, 1071 5, 1000 n,
				// 1000 x] stores w=5 and n="x", then ends at j=5.
				for (int j = i + 1; j < array.Length - 1; j += 2)
				{
					TypedValue key = array[j];
					TypedValue typedValue = array[j + 1];
					if (key.TypeCode == 1001)
					{
						SystemManager.Instance.LOGGER.InfoFormat("AppName型、別ブロックのため解読処理終了 : index={0}, code={1}, value={2}", j, key.TypeCode, key.Value);
						return true;
					}
					if (key.TypeCode != 1000)
					{
						SystemManager.Instance.LOGGER.ErrorFormat("keyレコードの型不正 : index={0}, code={1}, value={2}", j, key.TypeCode, key.Value);
						// Pairs decoded before this point stay in the dictionaries even though
						// false is returned.
						return false;
					}
					string key2 = key.Value.ToString();
					switch (typedValue.TypeCode)
					{
						case 1071:
							// Add merges into existing data rather than replacing it, and it
							// throws if the key is already in that dictionary.
							_intValues.Add(key2, (int)typedValue.Value);
							continue;
						case 1000:
							_stringValues.Add(key2, (string)typedValue.Value);
							continue;
						case 1040:
							_doubleValues.Add(key2, (double)typedValue.Value);
							continue;
						case 1001:
							SystemManager.Instance.LOGGER.WarnFormat("AppName型、別ブロックのため解読処理終了 : index={0}, code={1}, value={2}", j, key.TypeCode, typedValue.Value);
							return true;
						default:
							SystemManager.Instance.LOGGER.ErrorFormat("サポート外のデータ型、処理スキップ : index={0}, code={1}, key={2}, value={3}", j, key.TypeCode, key, typedValue.Value);
							continue;
					}
				}
				return true;
			}
			// No application-name record matched, so nothing was read.
			return false;
		}
	}
}
