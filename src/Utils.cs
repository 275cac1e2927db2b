/*
 * Static string helpers: turns bracketed letter codes into Turkish letters, formats long numbers
 * with group separators, and picks a first name from a full name.
 */
using System;
using UnityEngine;

public static class Utils
{
    public static string FixTurkishCharacters(string s)
	{
		// Replacements are case-sensitive, so "]c[" gives "ç" and "]C[" gives "Ç". For example,
		// "]s[eker" becomes "şeker".
		s = s.Replace ("]c[", "ç");
		s = s.Replace ("]c[", "ç");	
		s = s.Replace ("]i[", "ı");
		s = s.Replace ("]g[", "ğ");
		s = s.Replace ("]s[", "ş");	
		s = s.Replace ("]u[", "ü");
		s = s.Replace ("]o[", "ö");		
		s = s.Replace ("]C[", "Ç");	
		s = s.Replace ("]I[", "İ");
		s = s.Replace ("]G[", "Ğ");
		s = s.Replace ("]S[", "Ş");	
		s = s.Replace ("]U[", "Ü");
		s = s.Replace ("]O[", "Ö");
		s = s.Replace ("]B[", "ß");							
						
		return s;
	}

    public static string numberFormat(this long number)
    {
        // "N0" uses the current culture's separators and no decimals; in en-US, 1234567 gives
        // "1,234,567".
        return number.ToString("N0");
    }
	public static string GetFirstName(this String name){
		string[] names = name.Split (" ".ToCharArray ());
		// Only names of three or more parts check for a leading "tc", ignoring case. "TC Ali Veli"
		// gives "Ali", while "Tc Ali" has two parts and gives "Tc".
		if (names.Length > 2) {
			if (names [0].ToLower ().CompareTo ("tc") == 0) {
				return names [1];
			} else {
				return names[0];
			}
		}
		return names[0];
	}
}
