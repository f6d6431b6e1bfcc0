/*
 * Wraps a dotted version string and orders versions field by field as integers, after cutting off
 * any ".WXP" suffix. Equals and all six comparison operators route through CompareTo, so they
 * agree with its ordering.
 */
namespace Guardian.Shared
{
	public struct GuardianVersion : System.IComparable<GuardianVersion>
	{
		string version;

		public GuardianVersion( string version )
		{
			// Everything from the first ".WXP" onward is dropped, so "5.2.1.WXP" becomes "5.2.1"
			// and the rest can be parsed as numbers.
			int index = version.IndexOf( ".WXP" );
			if( index != -1 )
				version = version.Remove( index );

			this.version = version;
		}

		public override string ToString()
		{
			return version;
		}

		public int CompareTo( GuardianVersion other )
		{
			string[] v1 = version.Split( new char[] { '.' } );
			string[] v2 = other.version.Split( new char[] { '.' } );

			// The fields both versions have are compared first; when they are all equal, the version
			// with more fields is the greater, so "5.2" sorts below "5.2.1" and "5.2.0".
			for( int i = 0; i < v1.Length && i < v2.Length; i++ )
			{
				string sV1 = v1[i];
				string sV2 = v2[i];
				// Every dot-separated field must parse as an Int32, or Convert.ToInt32 throws.
				int iV1 = System.Convert.ToInt32( sV1 );
				int iV2 = System.Convert.ToInt32( sV2 );

				// Fields compare as numbers, so "5.10" sorts above "5.9", where a string
				// comparison would not.
				if( iV1 > iV2 )
					return 1;
				else if( iV1 != iV2 )
					return -1;
			}

			return v1.Length.CompareTo( v2.Length );
		}

		public override bool Equals( object obj )
		{
			// obj must be a boxed GuardianVersion; anything else makes the cast throw.
			GuardianVersion o = (GuardianVersion)obj;
			return this.CompareTo( o ) == 0;
		}

		public override int GetHashCode()
		{
			// Hash uses the field values, as CompareTo does, so "5.02" and "5.2" hash alike.
			int hash = 0;
			foreach( string field in version.Split( new char[] { '.' } ) )
				hash = hash * 31 + System.Convert.ToInt32( field );
			return hash;
		}

		public static bool operator >( GuardianVersion version1, GuardianVersion version2 )
		{
			return version1.CompareTo( version2 ) > 0;
		}

		public static bool operator <( GuardianVersion version1, GuardianVersion version2 )
		{
			return version1.CompareTo( version2 ) < 0;
		}

		public static bool operator >=( GuardianVersion version1, GuardianVersion version2 )
		{
			return version1.CompareTo( version2 ) >= 0;
		}

		public static bool operator <=( GuardianVersion version1, GuardianVersion version2 )
		{
			return version1.CompareTo( version2 ) <= 0;
		}

		public static bool operator ==( GuardianVersion version1, GuardianVersion version2 )
		{
			return version1.Equals( version2 );
		}

		public static bool operator !=( GuardianVersion version1, GuardianVersion version2 )
		{
			return !version1.Equals( version2 );
		}
	}
}
