/*
 * Holds a notification recipient's name, full name, email and notification flags. Combine narrows
 * the flags in place, and CheckNotifications tests them.
 */
namespace GleamTech.FileVista
{
    public class NotificationMember
    {
        private string fName;
        private string fFullName;
        private string fEmail;
        private Notifications fNotifications;

        public NotificationMember(string name, string fullName, string email, Notifications notifications)
        {
            fName = name;
            fFullName = fullName;
            fEmail = email;
            fNotifications = notifications;
        }

        public string Name { get { return fName; } }

        public string FullName { get { return fFullName; } }

        public string Email { get { return fEmail; } }

        public Notifications Notifications { get { return fNotifications; } }

        public void Combine(Notifications notifications)
        {
            // Combining takes the intersection, so only the flags present in both are kept. For
            // example, flags A|B combined with B|C leave B.
            fNotifications &= notifications;
        }

        public bool CheckNotifications(Notifications notifications)
        {
            // This is true only when every requested flag is set. With flags A|B, a request for A
            // is true, but a request for A|C is false.
            return (fNotifications & notifications) == notifications;
        }


    }
}
