using System;
namespace JalmeVex
{ 
   
/**************************************************************************************************
 * 
 *   Class Message: used to send messages between teams
 *
 *************************************************************************************************/

   
public class MessageEventArgs : EventArgs
{
   public DateTime time;
   public string command;         //message command string
   public string value;          // value of message
   public MessageEventArgs(string command, string value = "")
   {
      // Stamped with local time when the args object is created, not when the message was sent.
      time = DateTime.Now;
      this.command = command;
      this.value = value;
   }
}

   
}
