/*
 * Formats integers as decimal text, digit by digit, into one reusable StringBuilder capped at 12
 * characters, which is room for a sign and ten digits. The plus-sign variant also prefixes zero
 * and positive numbers, and getString reads the buffer again.
 */
using System.Text;
using UnityEngine;

public class IntToStringConverter {
	private StringBuilder _int32ToStringBuff = new StringBuilder(12, 12);
	
	public IntToStringConverter() {
	}
	
	public string convert(int number) {
		_int32ToStringBuff.clear();
		
		if(number < 0) {
			_int32ToStringBuff.Append('-');
			number = Mathf.Abs(number);
		}
		else if(number == 0) {
			_int32ToStringBuff.Append('0');
			return _int32ToStringBuff.getString();
		}
		
		// The digit count comes from repeated division by ten, so 4567 gives 4 digits.
		int digit = 1;
		for(int rest = number / 10; rest != 0; rest /= 10) digit++;
		while(digit != 0) {
			// The divisor for the leading digit: for 4 digits, 10^(4 - 1) = 1000, and 4567 / 1000 =
			// 4.
			int mul = (int)Mathf.Pow(10, digit - 1);
			int tmp = number / mul;
			// Subtracting the leading digit's part leaves the rest: 4567 - 4000 = 567, which the
			// next pass splits using 100.
			number -= tmp * mul;
			digit--;
			// Adding the digit to '0' gives its character because the digit characters are
			// consecutive.
			_int32ToStringBuff.Append((char)('0' + tmp));
		}
		return _int32ToStringBuff.getString();
	}
	
	/// <summary>
	/// Uses the same digit loop as convert, but zero and positive numbers get a plus sign: 0 gives
	/// +0 and 5 gives +5.
	/// </summary>
	public string addPlusSignConvert(int number) {
		_int32ToStringBuff.clear();
		
		if(number < 0) {
			_int32ToStringBuff.Append('-');
			number = Mathf.Abs(number);
		}
		else if(number == 0) {
			_int32ToStringBuff.Append('+');
			_int32ToStringBuff.Append('0');
			return _int32ToStringBuff.getString();
		}
		else {
			_int32ToStringBuff.Append('+');
		}
		
		int digit = 1;
		for(int rest = number / 10; rest != 0; rest /= 10) digit++;
		while(digit != 0) {
			int mul = (int)Mathf.Pow(10, digit - 1);
			int tmp = number / mul;
			number -= tmp * mul;
			digit--;
			_int32ToStringBuff.Append((char)('0' + tmp));
		}
		return _int32ToStringBuff.getString();
	}
	
	public string getString() {
		return _int32ToStringBuff.getString();
	}
}
