namespace Jalsanix.Core
{
    public delegate void ApplicationPreferecesChangedEvent(ApplicationPrefereces sender);
    public delegate void ApplicationThemeUpdatedEvent(ApplicationPrefereces sender);
    public enum ApplicationTheme
    {
        Light, // Kind of white
        Dark // Kind of black
    }
}
