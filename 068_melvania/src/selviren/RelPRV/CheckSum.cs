/*
 * Keeps a running int hash: each Inc multiplies it by 66307, then adds the number or character.
 */
namespace melvania.lib.RelPRV
{
	public class CheckSum
	{
		public CheckSum()
		{
			v = 0;
		}

		public int Value { get { return v; } }

		public void Inc(int n1)
		{
			v = v * c + n1;
		}

		public void Inc(string str)
		{
			foreach (char ch in str)
				v = v * c + ch;
		}

		int v;
		static int c = 66307;
	}
}
