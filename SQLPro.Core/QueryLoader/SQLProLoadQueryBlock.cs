namespace SQLPro.Core.QueryLoader
{
	// What we pass around where objects can load queries for display
    public delegate string SQLProLoadQueryBlock(ref string error);
}
