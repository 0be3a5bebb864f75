 /*
  * Reporters of file-check results, each implementing the same five calls: four record an added,
  * changed or removed file or a missing directory, and write ends the run. NULLLogger ignores
  * everything, EventLogger writes each event straight to the Application event log, FileLogger
  * writes lines to a file, EmailLogger gathers lines into one message sent by write, and SysLogger
  * sends each event at once as a UDP syslog datagram through Helper.
  */
 using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Net.Mail;
using System.Security;
using System.Text;


namespace _evvivel{
class NULLLogger: ILoggerInterface {
    public void addedLog(string file){

    }
    public void changedLog(string file){

    }
    public void removedLog(string file){

    }
    public void directoryNotFoundLog(string dir){

    }
    public void write(){
    }

}
 class EmailLogger: ILoggerInterface {

    string server;
    string to;
    StringBuilder body;
    MailMessage mail;
    int count=0;

    public EmailLogger(string s, string t){
        server=s;
        to =t;
        body=new StringBuilder();
        mail = new MailMessage("FileIntegrityChecker@localhost",to);
		// The subject timestamp is taken when the logger is built, not when the mail is sent.
		mail.Subject="FileIntegrityCheck update ["+System.DateTime.Now.ToString()+"]";
    }

    public void addedLog(string file){
        body.AppendLine(file + " added");
        count++;
    }
    public void changedLog(string file){
        body.AppendLine(file + " changed");

        count++;
    }
    public void removedLog(string file){
        body.AppendLine(file + " removed");

        count++;
    }
    public void directoryNotFoundLog(string dir){
        body.AppendLine(dir + " directory not found");

        count++;
    }

    public void write(){
        // count is read only here, so a run with no events still sends a mail reading No changes.
        if(count==0){
            body.AppendLine("No changes");
        }
		try{
        SmtpClient client= new SmtpClient(server);

        mail.Body=body.ToString();
        
        client.Send(mail);
		}catch(Exception e){
			Console.WriteLine("Failed to send email to " + to);
			Console.WriteLine(e);
		}

    }

}

 class SysLogger: ILoggerInterface {
    IPHostEntry ipHostInfo;
    IPAddress ipAddress;
    IPEndPoint ipLocalEndPoint;
    Helper helper;


    int count=0;

    /// <summary>
    /// Binds to the first address the local host name resolves to in the syslog host's address family,
    /// or to that family's any-address if it has none, with port 0 so the system picks the port.
    /// Connect only sets the default UDP target; nothing is sent yet.
    /// </summary>
    public SysLogger(string host,int port){
        ipHostInfo = Dns.GetHostEntry( Dns.GetHostName() );
        AddressFamily family = Dns.GetHostAddresses(host)[0].AddressFamily;
        ipAddress  = Array.Find(ipHostInfo.AddressList, a => a.AddressFamily == family) ?? (family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any);
        ipLocalEndPoint = new IPEndPoint( ipAddress,0);

        helper=new Helper(ipLocalEndPoint);
        helper.Connect(host,port);
   }

    private void send(int level,int facility,string txt){
		// After write has closed the client, isActive is false and later events are dropped
		// without notice.
		if(helper.isActive){
        // Priority is facility*8+level; facility 5 with level 6 gives 46, so an added file goes
        // out as <46>path added. ASCII encoding turns non-ASCII characters into question marks.
        string result = String.Format("<{0}>{1}",facility*8+level,txt);
        Byte[] msg_bytes = Encoding.ASCII.GetBytes(result);
        helper.Send(msg_bytes,msg_bytes.Length);
		}
    }

    public void addedLog(string file){
        send(6,5,file + " added");
        count++;
    }
    public void changedLog(string file){
        send(4,5,file + " changed");
        count++;
    }
    public void removedLog(string file){

        send(4,5,file + " removed");
        count++;
    }
    public void directoryNotFoundLog(string dir){
        send(3,5,dir + " directory not found");

        count++;
    }

    public void write(){
		if(helper.isActive){
			helper.Close();
		}
    }

}
 class EventLogger: ILoggerInterface {
    string source;
    string slog;

    int count=0;

    public EventLogger(){
        source="FileIntegrityChecker";
        slog="Application";
        // A missing source is registered under the Application log; the WriteEntry calls below use
        // that source, and addedLog's entries default to Information.
        if(!EventLog.SourceExists(source)){
            EventLog.CreateEventSource(source,slog);

        }

    }

    public void addedLog(string file){
        EventLog.WriteEntry(source,file + " added");

        count++;
    }
    public void changedLog(string file){
        EventLog.WriteEntry(source,file + " changed",EventLogEntryType.Warning);

        count++;
    }
    public void removedLog(string file){
        EventLog.WriteEntry(source,file + " removed",EventLogEntryType.Warning);

        count++;
    }
    public void directoryNotFoundLog(string dir){
        EventLog.WriteEntry(source,dir + " directory not found",EventLogEntryType.Error);

        count++;
    }

    public void write(){
    }

}

/// <summary>
/// UdpClient subclass that exposes the protected Active flag as isActive and closes the socket from
/// its finalizer if it is still open.
/// </summary>
public class Helper : UdpClient
{
	
     public Helper()
     {
     }

     public Helper(IPEndPoint ipe)
       : base(ipe)
     {   
     }	

	 ~Helper()
	 {
		 if(this.Active)
		   this.Close();
	 }
	 public bool isActive{
		 get {
			 return this.Active;
		 }
	 }
 }

 class FileLogger: ILoggerInterface {
    StreamWriter filestream;
    string fileN;
    int count=0;

    public FileLogger(string filename){

        try{
            // Passing false overwrites any existing log file. Only SecurityException is wrapped
            // with the file name; other open errors propagate unchanged.
            filestream=new StreamWriter(filename,false);
            fileN=filename;
        }catch(SecurityException e){
            throw new Exception("No permission to write logfile: "+filename,e);

        }
    }

    public void addedLog(string file){
        filestream.WriteLine(file + " added");
        count++;
    }
    public void changedLog(string file){
        count++;
        filestream.WriteLine(file + " changed");
    }
    public void removedLog(string file){
        count++;
        filestream.WriteLine(file + " removed");
    }
    public void directoryNotFoundLog(string dir){
        filestream.WriteLine(dir + " directory not found");
        count++;
    }

    public void write(){
        if(count==0){
            filestream.WriteLine("No changes");

        }else{
            Console.WriteLine("See "+fileN + " for details ");
        }
        // Flushing pushes buffered lines to the file; the writer itself stays open.
        filestream.Flush();
    }

}
}
