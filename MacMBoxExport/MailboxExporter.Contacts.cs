/*
 * Converts an Aspose MapiContact into a Microsoft Graph Contact and posts it to the target account
 * through ConstantsDll.graphClientTar. Each source field is read inside its own try/catch and
 * falls back to an empty string or an empty list, so a missing or throwing property blanks only
 * that field and does not stop the conversion. The IsReady flag picks the target: the user's
 * default contacts collection, or the contact folder keyed by MailboxPath. When a post fails and
 * the formatted error text contains one of a fixed set of error codes, RefreshOTar is called and,
 * if it returns true, the same contact is posted once more. The method returns the created
 * contact, or null when posting fails.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using System.Security.Cryptography;


using Microsoft.Win32;

using System.IO.Compression;

using Aspose.Email;
using Aspose.Email.Mapi;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
public partial class MailboxExporter{

/// <summary>
/// Returns the contact that Graph created, or null. MailboxPath is read only when IsReady is false,
/// where it is the key into ContactFolders.
/// </summary>
public async Task<Contact?> CreateContactGarTarAsync(MapiContact Contact,string MailboxPath,bool IsReady)
{

// Stays null unless a post succeeds, so it doubles as the failure result returned at the end.
Microsoft.Graph.Models.Contact? currentContact=null;

List<EmailAddress>emailAddresses = new List<EmailAddress>();
// Each of the three e-mail slots is added only when it is non-null, and a present slot always adds
// one entry, even if its address and name both end up empty. For example, Email1 and Email3
// present with Email2 null gives a list of two entries.
if(Contact.ElectronicAddresses.Email1!=null)
{

EmailAddress email1=new EmailAddress();
try{
// The address is copied only when AddressType is non-empty; a slot that has an address but a blank
// or null type is sent with Address set to "".
if(Contact.ElectronicAddresses.Email1.AddressType!=null)
{
if(Contact.ElectronicAddresses.Email1.AddressType.Length>0)
{
  email1.Address=Contact.ElectronicAddresses.Email1.EmailAddress;
}else{
  email1.Address="";
}
}else{
email1.Address="";
}
}catch(Exception){email1.Address="";}
try{
// The display name falls back to "" when it is null, empty or throws, so Name is never left null
// for a present slot.
if(Contact.ElectronicAddresses.Email1.DisplayName!=null)
{
if(Contact.ElectronicAddresses.Email1.DisplayName.Length>0)
{
  email1.Name=Contact.ElectronicAddresses.Email1.DisplayName;
}else{
  email1.Name="";
}
}else{
email1.Name="";
}
}catch(Exception){email1.Name="";}
emailAddresses.Add(email1);
}
if(Contact.ElectronicAddresses.Email2!=null)
{
EmailAddress email2=new EmailAddress();
try{
if(Contact.ElectronicAddresses.Email2.AddressType!=null)
{
if(Contact.ElectronicAddresses.Email2.AddressType.Length>0)
{
  email2.Address=Contact.ElectronicAddresses.Email2.EmailAddress;
}else{
  email2.Address="";
}
}else{
email2.Address="";
}
}catch(Exception){email2.Address="";}
try{
if(Contact.ElectronicAddresses.Email2.DisplayName!=null)
{
if(Contact.ElectronicAddresses.Email2.DisplayName.Length>0)
{
  email2.Name=Contact.ElectronicAddresses.Email2.DisplayName;
}else{
  email2.Name="";
}
}else{
email2.Name="";
}
}catch(Exception){email2.Name="";}
emailAddresses.Add(email2);
}
if(Contact.ElectronicAddresses.Email3!=null)
{
EmailAddress email3=new EmailAddress();
try{
if(Contact.ElectronicAddresses.Email3.AddressType!=null)
{
if(Contact.ElectronicAddresses.Email3.AddressType.Length>0)
{
  email3.Address=Contact.ElectronicAddresses.Email3.EmailAddress;
}else{
  email3.Address="";
}
}else{
email3.Address="";
}
}catch(Exception){email3.Address="";}
try{
if(Contact.ElectronicAddresses.Email3.DisplayName!=null)
{
if(Contact.ElectronicAddresses.Email3.DisplayName.Length>0)
{
  email3.Name=Contact.ElectronicAddresses.Email3.DisplayName;
}else{
  email3.Name="";
}
}else{
email3.Name="";
}
}catch(Exception){email3.Name="";}
emailAddresses.Add(email3);
}
String surname = "";
String middleName = "";
String givenName = "";
// The name parts start as "" and the empty catch blocks keep that value when NameInfo access
// throws, so Graph receives empty strings rather than nulls for these fields.
try{
if(Contact.NameInfo.GivenName!=null)
{
if(Contact.NameInfo.GivenName.Length>0)
{
  givenName=Contact.NameInfo.GivenName;
}else{
  givenName="";
}
}else{
givenName="";
}
}catch(Exception){}
try{
if(Contact.NameInfo.MiddleName!=null)
{
if(Contact.NameInfo.MiddleName.Length>0)
{
  middleName=Contact.NameInfo.MiddleName;
}else{
  middleName="";
}
}else{
middleName="";
}
}catch(Exception){}
try{
if(Contact.NameInfo.Surname!=null)
{
if(Contact.NameInfo.Surname.Length>0)
{
  surname=Contact.NameInfo.Surname;
}else{
  surname="";
}
}else{
surname="";
}
}catch(Exception){}
String generation = "";
try{
if(Contact.NameInfo.Generation!=null)
{
if(Contact.NameInfo.Generation.Length>0)
{
  generation=Contact.NameInfo.Generation;
}else{
  generation="";
}
}else{
generation="";
}
}catch(Exception){}
String displayName = "";
try{
if(Contact.NameInfo.DisplayName!=null)
{
if(Contact.NameInfo.DisplayName.Length>0)
{
  displayName=Contact.NameInfo.DisplayName;
}else{
  displayName="";
}
}else{
displayName="";
}
}catch(Exception){}
String fileAs = "";
try{
if(Contact.NameInfo.FileUnder!=null)
{
if(Contact.NameInfo.FileUnder.Length>0)
{
  fileAs=Contact.NameInfo.FileUnder;
}else{
  fileAs="";
}
}else{
fileAs="";
}
}catch(Exception){}
String initials = "";
try{
if(Contact.NameInfo.Initials!=null)
{
if(Contact.NameInfo.Initials.Length>0)
{
  initials=Contact.NameInfo.Initials;
}else{
  initials="";
}
}else{
initials="";
}
}catch(Exception){}
String nickName = "";
try{
if(Contact.NameInfo.Nickname!=null)
{
if(Contact.NameInfo.Nickname.Length>0)
{
  nickName=Contact.NameInfo.Nickname;
}else{
  nickName="";
}
}else{
nickName="";
}
}catch(Exception){}
// The home and business phone lists hold at most two numbers each, primary first and then the
// second number. Blank numbers are skipped, so a contact with only Home2 set yields a one-element
// list.
List<String>homePhones = new List<String>();
try{
if(Contact.Telephones.HomeTelephoneNumber!=null)
{
if(Contact.Telephones.HomeTelephoneNumber.Length>0)
{
  homePhones.Add(Contact.Telephones.HomeTelephoneNumber);
}
}
}catch(Exception){}
try{
if(Contact.Telephones.Home2TelephoneNumber!=null)
{
if(Contact.Telephones.Home2TelephoneNumber.Length>0)
{
  homePhones.Add(Contact.Telephones.Home2TelephoneNumber);
}
}
}catch(Exception){}
List<String>businessPhones = new List<String>();
try{
if(Contact.Telephones.BusinessTelephoneNumber!=null)
{
if(Contact.Telephones.BusinessTelephoneNumber.Length>0)
{
  businessPhones.Add(Contact.Telephones.BusinessTelephoneNumber);
}
}
}catch(Exception){}
try{
if(Contact.Telephones.Business2TelephoneNumber!=null)
{
if(Contact.Telephones.Business2TelephoneNumber.Length>0)
{
  businessPhones.Add(Contact.Telephones.Business2TelephoneNumber);
}
}
}catch(Exception){}
// Only one mobile number is carried over, as a plain string that defaults to "".
String mobilePhone = "";
try{
if(Contact.Telephones.MobileTelephoneNumber!=null)
{
if(Contact.Telephones.MobileTelephoneNumber.Length>0)
{
  mobilePhone=Contact.Telephones.MobileTelephoneNumber;
}else{
  mobilePhone="";
}
}else{
mobilePhone="";
}
}catch(Exception){}
// Each address object is created and assigned to the contact even when the source address is null,
// and in that case all of its properties stay unset. One try covers all five fields, so an
// exception on a later field keeps the ones already copied. Country maps to CountryOrRegion and
// StateOrProvince maps to State.
PhysicalAddress businessAddress = new PhysicalAddress();
if(Contact.PhysicalAddresses.WorkAddress!=null)
{
try{
if(Contact.PhysicalAddresses.WorkAddress.Street!=null)
{
if(Contact.PhysicalAddresses.WorkAddress.Street.Length>0)
{
  businessAddress.Street=Contact.PhysicalAddresses.WorkAddress.Street;
}
}
if(Contact.PhysicalAddresses.WorkAddress.City!=null)
{
if(Contact.PhysicalAddresses.WorkAddress.City.Length>0)
{
  businessAddress.City=Contact.PhysicalAddresses.WorkAddress.City;
}
}
if(Contact.PhysicalAddresses.WorkAddress.Country!=null)
{
if(Contact.PhysicalAddresses.WorkAddress.Country.Length>0)
{
  businessAddress.CountryOrRegion=Contact.PhysicalAddresses.WorkAddress.Country;
}
}
if(Contact.PhysicalAddresses.WorkAddress.StateOrProvince!=null)
{
if(Contact.PhysicalAddresses.WorkAddress.StateOrProvince.Length>0)
{
  businessAddress.State=Contact.PhysicalAddresses.WorkAddress.StateOrProvince;
}
}
if(Contact.PhysicalAddresses.WorkAddress.PostalCode!=null)
{
if(Contact.PhysicalAddresses.WorkAddress.PostalCode.Length>0)
{
  businessAddress.PostalCode=Contact.PhysicalAddresses.WorkAddress.PostalCode;
}
}
}catch(Exception){}
}
PhysicalAddress homeAddress = new PhysicalAddress();
if(Contact.PhysicalAddresses.HomeAddress!=null)
{
try{
if(Contact.PhysicalAddresses.HomeAddress.Street!=null)
{
if(Contact.PhysicalAddresses.HomeAddress.Street.Length>0)
{
  homeAddress.Street=Contact.PhysicalAddresses.HomeAddress.Street;
}
}
if(Contact.PhysicalAddresses.HomeAddress.City!=null)
{
if(Contact.PhysicalAddresses.HomeAddress.City.Length>0)
{
  homeAddress.City=Contact.PhysicalAddresses.HomeAddress.City;
}
}
if(Contact.PhysicalAddresses.HomeAddress.Country!=null)
{
if(Contact.PhysicalAddresses.HomeAddress.Country.Length>0)
{
  homeAddress.CountryOrRegion=Contact.PhysicalAddresses.HomeAddress.Country;
}
}
if(Contact.PhysicalAddresses.HomeAddress.StateOrProvince!=null)
{
if(Contact.PhysicalAddresses.HomeAddress.StateOrProvince.Length>0)
{
  homeAddress.State=Contact.PhysicalAddresses.HomeAddress.StateOrProvince;
}
}
if(Contact.PhysicalAddresses.HomeAddress.PostalCode!=null)
{
if(Contact.PhysicalAddresses.HomeAddress.PostalCode.Length>0)
{
  homeAddress.PostalCode=Contact.PhysicalAddresses.HomeAddress.PostalCode;
}
}
}catch(Exception){}
}
PhysicalAddress otherAddress = new PhysicalAddress();
if(Contact.PhysicalAddresses.OtherAddress!=null)
{
try{
if(Contact.PhysicalAddresses.OtherAddress.Street!=null)
{
if(Contact.PhysicalAddresses.OtherAddress.Street.Length>0)
{
  otherAddress.Street=Contact.PhysicalAddresses.OtherAddress.Street;
}
}
if(Contact.PhysicalAddresses.OtherAddress.City!=null)
{
if(Contact.PhysicalAddresses.OtherAddress.City.Length>0)
{
  otherAddress.City=Contact.PhysicalAddresses.OtherAddress.City;
}
}
if(Contact.PhysicalAddresses.OtherAddress.Country!=null)
{
if(Contact.PhysicalAddresses.OtherAddress.Country.Length>0)
{
  otherAddress.CountryOrRegion=Contact.PhysicalAddresses.OtherAddress.Country;
}
}
if(Contact.PhysicalAddresses.OtherAddress.StateOrProvince!=null)
{
if(Contact.PhysicalAddresses.OtherAddress.StateOrProvince.Length>0)
{
  otherAddress.State=Contact.PhysicalAddresses.OtherAddress.StateOrProvince;
}
}
if(Contact.PhysicalAddresses.OtherAddress.PostalCode!=null)
{
if(Contact.PhysicalAddresses.OtherAddress.PostalCode.Length>0)
{
  otherAddress.PostalCode=Contact.PhysicalAddresses.OtherAddress.PostalCode;
}
}
}catch(Exception){}
}
// The professional fields are copied directly with no null or length check, so a null source value
// replaces the "" default with null. Only an exception keeps the "" default.
String assistantName = "";
try{
assistantName=Contact.ProfessionalInfo.Assistant;
}catch(Exception){}
String companyName = "";
try{
companyName=Contact.ProfessionalInfo.CompanyName;
}catch(Exception){}
String department = "";
try{
department=Contact.ProfessionalInfo.DepartmentName;
}catch(Exception){}
String manager = "";
try{
manager=Contact.ProfessionalInfo.ManagerName;
}catch(Exception){}
String officeLocation = "";
try{
officeLocation=Contact.ProfessionalInfo.OfficeLocation;
}catch(Exception){}
String profession = "";
try{
profession=Contact.ProfessionalInfo.Profession;
}catch(Exception){}
String title = "";
try{
title=Contact.ProfessionalInfo.Title;
}catch(Exception){}
// Children are copied one by one into a new list; a null or empty array leaves the list empty.
List<String>children = new List<String>();
try{
if(Contact.PersonalInfo.Children!=null)
{
if(Contact.PersonalInfo.Children.Length!=0)
{
foreach(var child in Contact.PersonalInfo.Children)
{
children.Add(child);
}
}
}
}catch(Exception){}
// The spouse name, home page and notes follow the same direct-copy rule as the professional
// fields.
String spouseName = "";
try{
spouseName=Contact.PersonalInfo.SpouseName;
}catch(Exception){}
String businessHomePage = "";
try{
businessHomePage=Contact.PersonalInfo.BusinessHomePage;
}catch(Exception){}
List<String>imAddresses = new List<String>();
try{
// The instant-messaging address is added only when the contact has one, so the list holds no empty entry.
if(!string.IsNullOrEmpty(Contact.PersonalInfo.InstantMessagingAddress))
imAddresses.Add(Contact.PersonalInfo.InstantMessagingAddress);
}catch(Exception){}
String personalNotes = "";
try{
personalNotes=Contact.PersonalInfo.Notes;
}catch(Exception){}
// Categories are copied the same way as children, so the Graph contact gets its own list and never
// a null one.
List<String>categories = new List<String>();
try{
if(Contact.Categories!=null)
{
if(Contact.Categories.Length!=0)
{
foreach(var category in Contact.Categories)
{
categories.Add(category);
}
}
}
}catch(Exception){}
// Every collected value is assigned here, including the empty defaults, so the request carries all
// of these properties even when the source contact lacked them.
Microsoft.Graph.Models.Contact newContact=new Microsoft.Graph.Models.Contact
{
EmailAddresses = emailAddresses,
Surname = surname,
MiddleName = middleName,
GivenName = givenName,
Generation = generation,
DisplayName = displayName,
FileAs = fileAs,
Initials = initials,
NickName = nickName,
HomePhones = homePhones,
BusinessPhones = businessPhones,
MobilePhone = mobilePhone,
BusinessAddress = businessAddress,
HomeAddress = homeAddress,
OtherAddress = otherAddress,
AssistantName = assistantName,
CompanyName = companyName,
Department = department,
Manager = manager,
OfficeLocation = officeLocation,
Profession = profession,
Title = title,
Children = children,
SpouseName = spouseName,
BusinessHomePage = businessHomePage,
ImAddresses = imAddresses,
PersonalNotes = personalNotes,
Categories = categories,
};
var contactResult=newContact;

// True posts to the user's default contacts collection; false posts into the folder whose key is
// MailboxPath. Apart from this target, both branches handle errors the same way.
if(IsReady==true)
{
try
{
currentContact=await ConstantsDll.graphClientTar.Me.Contacts.PostAsync(contactResult);
}
catch (Exception ex)
{
// The error text is built from the format string ConstantsDll.TWELVE and the exception. The retry
// decision below is a case-sensitive substring search in this text.
String errorText = string.Format(ConstantsDll.TWELVE,ex);
bool logged=LogDll.WriteErrorLog("Error in TheSyncClass::CreateContactGarTarAsync:" + errorText + "\r" + "");
// Only these error codes lead to a refresh and a retry. Any other failure is just logged and ends
// with currentContact still null.
if(errorText.IndexOf("TokenCreatedExceedsLimit")!=-1
||
errorText.IndexOf("InvalidRequest")!=-1
||
errorText.IndexOf("InvalidDataFormat")!=-1
||
errorText.IndexOf("InvalidStartDateTime")!=-1
||
errorText.IndexOf("InvalidAttachment")!=-1
||
errorText.IndexOf("InvalidDateTime")!=-1
||
errorText.IndexOf("InvalidEnumValue")!=-1
||
errorText.IndexOf("InvalidEndDateTime")!=-1
||
errorText.IndexOf("UnknownErrorCode")!=-1)
{

// When RefreshOTar returns false, the method gives up at once and returns null without a second
// post.
if(RefreshOTar()==false)
{
LogDll.WriteErrorLog("Unable to Client::CreateContactGarTarAsync");
return null;
}
try
{
Microsoft.Graph.Models.Contact? retriedContact=null;
// A failure of the retry is logged and ends as a null result.
try{
// The retry posts the same contactResult object once. There is no further retry if this attempt
// fails too.
var postedContact=await ConstantsDll.graphClientTar.Me.Contacts.PostAsync(contactResult);
retriedContact=postedContact;
}catch(Exception exRetry){
LogDll.WriteErrorLog("Error in TheSyncClass::CreateContactGarTarAsync:" + string.Format(ConstantsDll.TWELVE,exRetry) + "\r" + "");
}
// retriedContact is still null here if the retry threw, so the method then returns null.
currentContact=retriedContact;
}
catch
{
}
}
}
}
else
{
try
{
// MailboxPath selects the folder through the ContactFolders indexer, so it must name a folder that
// exists in the target mailbox.
currentContact=await ConstantsDll.graphClientTar.Me.ContactFolders[MailboxPath].Contacts.PostAsync(contactResult);
}
catch (Exception ex)
{
String errorText = string.Format(ConstantsDll.TWELVE,ex);
bool logged=LogDll.WriteErrorLog("Error in TheSyncClass::CreateContactGarTarAsync:" + errorText + "\r" + "");
// This check uses the same error-code set as the default-collection branch; a match leads to a
// refresh and one retry against the same folder.
if(errorText.IndexOf("TokenCreatedExceedsLimit")!=-1
||
errorText.IndexOf("InvalidRequest")!=-1
||
errorText.IndexOf("InvalidDataFormat")!=-1
||
errorText.IndexOf("InvalidStartDateTime")!=-1
||
errorText.IndexOf("InvalidAttachment")!=-1
||
errorText.IndexOf("InvalidDateTime")!=-1
||
errorText.IndexOf("InvalidEnumValue")!=-1
||
errorText.IndexOf("InvalidEndDateTime")!=-1
||
errorText.IndexOf("UnknownErrorCode")!=-1)
{

// A false result from RefreshOTar returns null here as well, before any retry against the folder.
if(RefreshOTar()==false)
{
LogDll.WriteErrorLog("Unable to Client::CreateContactGarTarAsync");
return null;
}
try
{
Microsoft.Graph.Models.Contact? retriedContact=null;
try{
// The retry targets the same folder key and the same contact object as the first attempt.
var postedContact=await ConstantsDll.graphClientTar.Me.ContactFolders[MailboxPath].Contacts.PostAsync(contactResult);
retriedContact=postedContact;
}catch(Exception exRetry){
LogDll.WriteErrorLog("Error in TheSyncClass::CreateContactGarTarAsync:" + string.Format(ConstantsDll.TWELVE,exRetry) + "\r" + "");
}
currentContact=retriedContact;
}
catch
{
}
}
}
}
// The result is null after a failed post, a failed refresh or a failed retry, and otherwise it is
// the contact that Graph returned.
return currentContact;
}

}

}
