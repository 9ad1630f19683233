public enum ViewTransitionType
{
	Root,
	Modal,
	Push
}
