public enum ViewState
{
	Hidden,
	Showing,
	Idle,
	Closing,
	Closed
}
