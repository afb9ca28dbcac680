/// <summary>
/// Screen that casts its refresh payload to T.
/// </summary>
public class ZalnoviaScreenBase<T> : ZalnoviaScreenBase
	where T : ZalnoviaScreenData
{
	//Protected properties
	protected T m_data;

	//Public accessors
	public bool HasData
	{
		get
		{
			 return m_data != null;
		}
	}

	public override void RefreshContent( object payload )
	{
		base.RefreshContent( payload );

		//Cast payload to T data
		m_data = payload as T;

		if ( HasData )
		{
			OnDataReceived( m_data );
		}
	}

	protected virtual void OnDataReceived( T data )
	{
		//Derived classes will implement this
	}
}
