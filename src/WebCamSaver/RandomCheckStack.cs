/*
 * Remembers the last stackSize integers in a ring buffer, for asking whether a value was seen
 * recently.
 */
namespace WebCamSaver
{
	public class RandomCheckStack
	{
		private int[] intStack;
		private int stackSize;
		private int stackCursor;
		
		public RandomCheckStack( int stackSize )
		{
			intStack = new int[ stackSize ];
			for ( int i = 0; i < stackSize; ++i )
			{
				// Empty slots hold -1, so CheckValue(-1) is true until every slot is overwritten.
				intStack[ i ] = -1;
			}
			
			this.stackSize   = stackSize;
			this.stackCursor = 0;
		}
		
		public void AddValue( int theValue )
		{
			// Overwrites the oldest slot: a size of 3 after adding 5, 6, 7, 8 holds 8, 6, 7.
			intStack[ stackCursor++ ] = theValue;
			
			if ( stackCursor >= stackSize )
				stackCursor = 0;
		}
		
		public bool CheckValue( int theValue )
		{
			bool retVal = false;
			
			for ( int i = 0; i < stackSize; ++i )
			{
				if ( theValue == intStack[ i ] )
				{
					retVal = true;
					break;
				}
			}
			
			return retVal;
		}
	}
}
