namespace Guardian.Shared
{
	/// <summary>
	/// Dotted version number compared field by field as integers, so "1.10" sorts above "1.9".
	/// </summary>
	public struct GuardianVersion : System.IComparable<GuardianVersion>
	{
		string version;

		public GuardianVersion( string version )
		{
			// Drops the ".WXP" platform suffix and everything after it, so "5.2.WXP" compares as
			// "5.2".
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

			// Only versions with the same number of dotted fields compare; "5.2" against "5.2.1"
			// throws.
			if( v1.Length != v2.Length )
				throw new System.ArgumentException( "Different minor versions count." );

			for( int i = 0; i < v1.Length; i++ )
			{
				string sV1 = v1[i];
				string sV2 = v2[i];
				// Each field must parse as an Int32, otherwise Convert throws FormatException or
				// OverflowException.
				int iV1 = System.Convert.ToInt32( sV1 );
				int iV2 = System.Convert.ToInt32( sV2 );

				if( iV1 > iV2 )
					return 1;
				else if( iV1 != iV2 )
					return -1;
			}

			return 0;
		}

		public override bool Equals( object obj )
		{
			// Throws on null or a non-version object instead of returning false.
			GuardianVersion o = (GuardianVersion)obj;
			return this.CompareTo( o ) == 0;
		}

		public override int GetHashCode()
		{
			// Hash uses the text, so "5.02" and "5.2" compare equal yet hash differently.
			return this.version.GetHashCode();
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
