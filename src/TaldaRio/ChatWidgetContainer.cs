namespace TaldaRio
{
    public class ChatWidgetContainer : WidgetContainer
    {
        public override int GetContainerSortingOrder()
        {
            return 10;
        }
    }
}
