namespace NorneRio.Class
{
    public class UserTask
    {
        public int taskID;
    }
}
