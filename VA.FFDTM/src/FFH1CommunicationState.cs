/*
 * Four named states; as an enum, NoIdentity is the default value.
 */
namespace SOLRELIO.FFDTM
{
    public enum FFH1CommunicationState
	{
		NoIdentity,
		SMIdentify,
		FMSInitiate,
		FMSInitiateDone
	}
}
