#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace BelraTor.Contracts.Crm.V1 {
  public static partial class CrmBridge
  {
    /// <summary>
    /// This string, joined with a method name, forms the wire path, for example
    /// "/belrator.crm.v1.CrmBridge/ListAccountTypes". Clients and servers match it exactly and
    /// case-sensitively, so any change here cuts off every peer still using the old name.
    /// </summary>
    static readonly string __ServiceName = "belrator.crm.v1.CrmBridge";

    /// <summary>
    /// Marshaller for ListAccountTypesRequest. grpc::Marshallers.Create takes a writer and a
    /// reader. The reader lambda passes ListAccountTypesRequest.Parser to
    /// __Helper_DeserializeMessage, and that Parser is what decides which message type the incoming
    /// bytes become. The GeneratedCode attribute on each field records the tool name
    /// grpc_csharp_plugin with a null version; it is metadata only and does not change how the
    /// field behaves.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ListAccountTypesRequest> __Marshaller_belrator_crm_v1_ListAccountTypesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ListAccountTypesRequest.Parser));
    /// <summary>
    /// Reads and writes AccountTypeList, the reply of ListAccountTypes. No other Method field in
    /// this class uses it, so a change to AccountTypeList affects only that one call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.AccountTypeList> __Marshaller_belrator_crm_v1_AccountTypeList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.AccountTypeList.Parser));
    /// <summary>
    /// Request marshaller for CreateAccount, which is the only call that takes
    /// CreateAccountRequest.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CreateAccountRequest> __Marshaller_belrator_crm_v1_CreateAccountRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CreateAccountRequest.Parser));
    /// <summary>
    /// CreateAccountResponse is the reply of CreateAccount alone. This sets CreateAccount apart
    /// from CreatePamm, whose reply is the shared CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CreateAccountResponse> __Marshaller_belrator_crm_v1_CreateAccountResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CreateAccountResponse.Parser));
    /// <summary>
    /// GetAccountRequest is the request of four calls: GetAccount, GetTraderSecurity, GetPropRule
    /// and GetCopyProvider. Adding, removing or renumbering one of its fields changes the input of
    /// all four at once.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.GetAccountRequest> __Marshaller_belrator_crm_v1_GetAccountRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.GetAccountRequest.Parser));
    /// <summary>
    /// AccountInfo is used only as the reply of GetAccount, even though GetAccountRequest, its
    /// request, also feeds three other calls with different replies.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.AccountInfo> __Marshaller_belrator_crm_v1_AccountInfo = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.AccountInfo.Parser));
    /// <summary>
    /// Request marshaller for ChangeAccountType. Like most request types below, it pairs with the
    /// CommandResult reply marshaller that follows.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ChangeAccountTypeRequest> __Marshaller_belrator_crm_v1_ChangeAccountTypeRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ChangeAccountTypeRequest.Parser));
    /// <summary>
    /// CommandResult is the reply of 33 of the calls below, including GetRequest. Any change to its
    /// fields changes what every one of those calls returns, so check it against all of them before
    /// editing.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CommandResult> __Marshaller_belrator_crm_v1_CommandResult = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CommandResult.Parser));
    /// <summary>
    /// Request marshaller for ChangeLeverage only; its reply is CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ChangeLeverageRequest> __Marshaller_belrator_crm_v1_ChangeLeverageRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ChangeLeverageRequest.Parser));
    /// <summary>
    /// Request marshaller for SetAccountState only; its reply is CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.SetAccountStateRequest> __Marshaller_belrator_crm_v1_SetAccountStateRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.SetAccountStateRequest.Parser));
    /// <summary>
    /// Request marshaller for SetSwapMode only; its reply is CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.SetSwapModeRequest> __Marshaller_belrator_crm_v1_SetSwapModeRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.SetSwapModeRequest.Parser));
    /// <summary>
    /// SetPasswordRequest is the request of both SetPassword and SetInvestorPassword. The bytes on
    /// the wire have the same shape for both, so only the call name in the path tells the two
    /// apart.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.SetPasswordRequest> __Marshaller_belrator_crm_v1_SetPasswordRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.SetPasswordRequest.Parser));
    /// <summary>
    /// ChangePasswordRequest is its own type, separate from SetPasswordRequest, and is used only by
    /// ChangePassword. Editing it leaves SetPassword and SetInvestorPassword untouched.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ChangePasswordRequest> __Marshaller_belrator_crm_v1_ChangePasswordRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ChangePasswordRequest.Parser));
    /// <summary>
    /// One marshaller instance serves every call that takes LoginRequest. It holds only its two
    /// delegates, so sharing it across those calls carries no state from one call to the next.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.LoginRequest> __Marshaller_belrator_crm_v1_LoginRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.LoginRequest.Parser));
    /// <summary>
    /// TraderSecurityInfo is the reply of GetTraderSecurity, a call whose request is the shared
    /// GetAccountRequest rather than a type of its own.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.TraderSecurityInfo> __Marshaller_belrator_crm_v1_TraderSecurityInfo = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.TraderSecurityInfo.Parser));
    /// <summary>
    /// TraderTotpSetup is the reply of BeginTraderTotp only. That call's request is the shared
    /// LoginRequest.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.TraderTotpSetup> __Marshaller_belrator_crm_v1_TraderTotpSetup = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.TraderTotpSetup.Parser));
    /// <summary>
    /// Because TraderTotpCodeRequest is a type of its own, separate from LoginRequest, the input of
    /// ConfirmTraderTotp can change without touching the calls that take LoginRequest.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.TraderTotpCodeRequest> __Marshaller_belrator_crm_v1_TraderTotpCodeRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.TraderTotpCodeRequest.Parser));
    /// <summary>
    /// TraderTotpCodes is shared by the ConfirmTraderTotp and BelraTorRecoveryCodes replies.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.TraderTotpCodes> __Marshaller_belrator_crm_v1_TraderTotpCodes = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.TraderTotpCodes.Parser));
    /// <summary>
    /// Request marshaller for UpdateProfile only; its reply is CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.UpdateProfileRequest> __Marshaller_belrator_crm_v1_UpdateProfileRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.UpdateProfileRequest.Parser));
    /// <summary>
    /// MoneyRequest is the request of Deposit, Credit, ReserveWithdrawal and ReserveBeforePayout.
    /// All four send the same message shape, and the call name alone picks which of them the server
    /// runs.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.MoneyRequest> __Marshaller_belrator_crm_v1_MoneyRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.MoneyRequest.Parser));
    /// <summary>
    /// SettleWithdrawalRequest is shared by CommitWithdrawal and ReleaseWithdrawal. It is a
    /// separate type from MoneyRequest, so those two calls can carry fields that the four
    /// MoneyRequest calls do not.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.SettleWithdrawalRequest> __Marshaller_belrator_crm_v1_SettleWithdrawalRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.SettleWithdrawalRequest.Parser));
    /// <summary>
    /// GetRequestRequest is taken only by GetRequest. That call replies with the shared
    /// CommandResult, not with a dedicated info type.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.GetRequestRequest> __Marshaller_belrator_crm_v1_GetRequestRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.GetRequestRequest.Parser));
    /// <summary>
    /// Request marshaller for ListDeals; DealList, next, is its reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ListDealsRequest> __Marshaller_belrator_crm_v1_ListDealsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ListDealsRequest.Parser));
    /// <summary>
    /// DealList is the reply of ListDeals and is used nowhere else in this class.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.DealList> __Marshaller_belrator_crm_v1_DealList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.DealList.Parser));
    /// <summary>
    /// Request marshaller for ListEvents; EventList, next, is its reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ListEventsRequest> __Marshaller_belrator_crm_v1_ListEventsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ListEventsRequest.Parser));
    /// <summary>
    /// EventList is the reply of ListEvents only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.EventList> __Marshaller_belrator_crm_v1_EventList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.EventList.Parser));
    /// <summary>
    /// SetPropRuleRequest is taken only by SetPropRule. The matching RemovePropRule has no request
    /// type of its own and takes LoginRequest instead.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.SetPropRuleRequest> __Marshaller_belrator_crm_v1_SetPropRuleRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.SetPropRuleRequest.Parser));
    /// <summary>
    /// PropPayoutRequest is the request of PayProp only; its reply is CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.PropPayoutRequest> __Marshaller_belrator_crm_v1_PropPayoutRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.PropPayoutRequest.Parser));
    /// <summary>
    /// PropRuleInfo is the reply of GetPropRule, whose request is the shared GetAccountRequest.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.PropRuleInfo> __Marshaller_belrator_crm_v1_PropRuleInfo = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.PropRuleInfo.Parser));
    /// <summary>
    /// Request marshaller for ListPropRules; PropRuleList, next, is its reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ListPropRulesRequest> __Marshaller_belrator_crm_v1_ListPropRulesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ListPropRulesRequest.Parser));
    /// <summary>
    /// PropRuleList is the reply of ListPropRules only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.PropRuleList> __Marshaller_belrator_crm_v1_PropRuleList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.PropRuleList.Parser));
    /// <summary>
    /// SetPropNewsWindowRequest is taken only by SetPropNewsWindow. Removal of a news window has
    /// its own request type, below, unlike removal of a prop rule.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.SetPropNewsWindowRequest> __Marshaller_belrator_crm_v1_SetPropNewsWindowRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.SetPropNewsWindowRequest.Parser));
    /// <summary>
    /// RemovePropNewsWindowRequest is the request of RemovePropNewsWindow only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.RemovePropNewsWindowRequest> __Marshaller_belrator_crm_v1_RemovePropNewsWindowRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.RemovePropNewsWindowRequest.Parser));
    /// <summary>
    /// Request marshaller for ListPropNewsWindows; PropNewsWindowList, next, is its reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ListPropNewsWindowsRequest> __Marshaller_belrator_crm_v1_ListPropNewsWindowsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ListPropNewsWindowsRequest.Parser));
    /// <summary>
    /// PropNewsWindowList is the reply of ListPropNewsWindows only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.PropNewsWindowList> __Marshaller_belrator_crm_v1_PropNewsWindowList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.PropNewsWindowList.Parser));
    /// <summary>
    /// SetPropTemplateRequest is taken only by SetPropTemplate.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.SetPropTemplateRequest> __Marshaller_belrator_crm_v1_SetPropTemplateRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.SetPropTemplateRequest.Parser));
    /// <summary>
    /// RemovePropTemplateRequest is taken only by RemovePropTemplate.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.RemovePropTemplateRequest> __Marshaller_belrator_crm_v1_RemovePropTemplateRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.RemovePropTemplateRequest.Parser));
    /// <summary>
    /// Request marshaller for ListPropTemplates; PropTemplateList, next, is its reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ListPropTemplatesRequest> __Marshaller_belrator_crm_v1_ListPropTemplatesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ListPropTemplatesRequest.Parser));
    /// <summary>
    /// PropTemplateList is the reply of ListPropTemplates only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.PropTemplateList> __Marshaller_belrator_crm_v1_PropTemplateList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.PropTemplateList.Parser));
    /// <summary>
    /// ApplyPropTemplateRequest is taken only by ApplyPropTemplate, which replies with
    /// CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ApplyPropTemplateRequest> __Marshaller_belrator_crm_v1_ApplyPropTemplateRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ApplyPropTemplateRequest.Parser));
    /// <summary>
    /// CopyLinkRequest is the request of the call named LinkCopy. Type names and call names are
    /// ordered differently here, so search by the Method field rather than by the type name.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CopyLinkRequest> __Marshaller_belrator_crm_v1_CopyLinkRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CopyLinkRequest.Parser));
    /// <summary>
    /// CopyUnlinkRequest is the request of UnlinkCopy only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CopyUnlinkRequest> __Marshaller_belrator_crm_v1_CopyUnlinkRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CopyUnlinkRequest.Parser));
    /// <summary>
    /// CopyPauseRequest is the request of PauseCopy only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CopyPauseRequest> __Marshaller_belrator_crm_v1_CopyPauseRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CopyPauseRequest.Parser));
    /// <summary>
    /// CopySettleRequest is the request of SettleCopy only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CopySettleRequest> __Marshaller_belrator_crm_v1_CopySettleRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CopySettleRequest.Parser));
    /// <summary>
    /// GetCopyLinkRequest is taken only by GetCopyLink; CopyLinkInfo, next, is its reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.GetCopyLinkRequest> __Marshaller_belrator_crm_v1_GetCopyLinkRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.GetCopyLinkRequest.Parser));
    /// <summary>
    /// CopyLinkInfo is the reply of GetCopyLink only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CopyLinkInfo> __Marshaller_belrator_crm_v1_CopyLinkInfo = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CopyLinkInfo.Parser));
    /// <summary>
    /// Request marshaller for ListCopyLinks; CopyLinkList, next, is its reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ListCopyLinksRequest> __Marshaller_belrator_crm_v1_ListCopyLinksRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ListCopyLinksRequest.Parser));
    /// <summary>
    /// CopyLinkList is the reply of ListCopyLinks only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CopyLinkList> __Marshaller_belrator_crm_v1_CopyLinkList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CopyLinkList.Parser));
    /// <summary>
    /// CopyProviderInfo is the reply of GetCopyProvider, whose request is the shared
    /// GetAccountRequest.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CopyProviderInfo> __Marshaller_belrator_crm_v1_CopyProviderInfo = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CopyProviderInfo.Parser));
    /// <summary>
    /// CreatePammRequest is taken only by CreatePamm, which replies with CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CreatePammRequest> __Marshaller_belrator_crm_v1_CreatePammRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CreatePammRequest.Parser));
    /// <summary>
    /// PammRequestRequest is the request of the call named RequestPamm.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.PammRequestRequest> __Marshaller_belrator_crm_v1_PammRequestRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.PammRequestRequest.Parser));
    /// <summary>
    /// CancelPammRequest is taken only by CancelPamm.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.CancelPammRequest> __Marshaller_belrator_crm_v1_CancelPammRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.CancelPammRequest.Parser));
    /// <summary>
    /// SettlePammRequest is taken only by SettlePamm.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.SettlePammRequest> __Marshaller_belrator_crm_v1_SettlePammRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.SettlePammRequest.Parser));
    /// <summary>
    /// GetPammRequest is taken only by GetPamm; PammInfo, next, is its reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.GetPammRequest> __Marshaller_belrator_crm_v1_GetPammRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.GetPammRequest.Parser));
    /// <summary>
    /// PammInfo is the reply of GetPamm only.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.PammInfo> __Marshaller_belrator_crm_v1_PammInfo = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.PammInfo.Parser));
    /// <summary>
    /// Request marshaller for ListPamm; PammList, next, is its reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.ListPammRequest> __Marshaller_belrator_crm_v1_ListPammRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.ListPammRequest.Parser));
    /// <summary>
    /// PammList is the last marshaller. Every Method field below reads marshallers from this block,
    /// so any new marshaller has to be declared above the first Method field, or that Method would
    /// read it as null.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::BelraTor.Contracts.Crm.V1.PammList> __Marshaller_belrator_crm_v1_PammList = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::BelraTor.Contracts.Crm.V1.PammList.Parser));

    /// <summary>
    /// Describes ListAccountTypes as a Unary call: exactly one request message in and one reply
    /// out. The initializer reads __ServiceName and two marshallers, which works only because those
    /// are declared above it. Static initializers run in textual order, so moving this field higher
    /// would bind null into the Method.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ListAccountTypesRequest, global::BelraTor.Contracts.Crm.V1.AccountTypeList> __Method_ListAccountTypes = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ListAccountTypesRequest, global::BelraTor.Contracts.Crm.V1.AccountTypeList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListAccountTypes",
        __Marshaller_belrator_crm_v1_ListAccountTypesRequest,
        __Marshaller_belrator_crm_v1_AccountTypeList);

    /// <summary>
    /// CreateAccount is reached at "/belrator.crm.v1.CrmBridge/CreateAccount". The string literal,
    /// not the field name __Method_CreateAccount, is what peers match, so the field can be renamed
    /// freely but the literal cannot.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.CreateAccountRequest, global::BelraTor.Contracts.Crm.V1.CreateAccountResponse> __Method_CreateAccount = new grpc::Method<global::BelraTor.Contracts.Crm.V1.CreateAccountRequest, global::BelraTor.Contracts.Crm.V1.CreateAccountResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateAccount",
        __Marshaller_belrator_crm_v1_CreateAccountRequest,
        __Marshaller_belrator_crm_v1_CreateAccountResponse);

    /// <summary>
    /// GetAccount maps GetAccountRequest to AccountInfo. The generic arguments of Method must match
    /// the two marshallers' message types, so putting a marshaller for another type here is a type
    /// error.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.GetAccountRequest, global::BelraTor.Contracts.Crm.V1.AccountInfo> __Method_GetAccount = new grpc::Method<global::BelraTor.Contracts.Crm.V1.GetAccountRequest, global::BelraTor.Contracts.Crm.V1.AccountInfo>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetAccount",
        __Marshaller_belrator_crm_v1_GetAccountRequest,
        __Marshaller_belrator_crm_v1_AccountInfo);

    /// <summary>
    /// ChangeAccountType is the first call that replies with CommandResult. From here on, most
    /// Method fields reuse that one reply marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ChangeAccountTypeRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_ChangeAccountType = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ChangeAccountTypeRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ChangeAccountType",
        __Marshaller_belrator_crm_v1_ChangeAccountTypeRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// ChangeLeverage sends ChangeLeverageRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ChangeLeverageRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_ChangeLeverage = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ChangeLeverageRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ChangeLeverage",
        __Marshaller_belrator_crm_v1_ChangeLeverageRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// SetAccountState sends SetAccountStateRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SetAccountStateRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_SetAccountState = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SetAccountStateRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetAccountState",
        __Marshaller_belrator_crm_v1_SetAccountStateRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// SetSwapMode sends SetSwapModeRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SetSwapModeRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_SetSwapMode = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SetSwapModeRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetSwapMode",
        __Marshaller_belrator_crm_v1_SetSwapModeRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// SetPassword has the type Method&lt;SetPasswordRequest, CommandResult&gt;, the same as
    /// SetInvestorPassword below.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPasswordRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_SetPassword = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPasswordRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetPassword",
        __Marshaller_belrator_crm_v1_SetPasswordRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// ChangePassword takes ChangePasswordRequest, unlike SetPassword and SetInvestorPassword,
    /// which share SetPasswordRequest.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ChangePasswordRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_ChangePassword = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ChangePasswordRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ChangePassword",
        __Marshaller_belrator_crm_v1_ChangePasswordRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// Same request and reply types as SetPassword, so passing __Method_SetPassword where
    /// __Method_SetInvestorPassword was meant still type-checks. Only the name string
    /// "SetInvestorPassword" makes the server run this call instead.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPasswordRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_SetInvestorPassword = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPasswordRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetInvestorPassword",
        __Marshaller_belrator_crm_v1_SetPasswordRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// LoginRequest is the request for five calls: RemoveInvestorPassword, BeginTraderTotp,
    /// DisableTraderTotp, BelraTorRecoveryCodes and RemovePropRule. Adding, removing or
    /// renumbering a field in it changes the input of all five together.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_RemoveInvestorPassword = new grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RemoveInvestorPassword",
        __Marshaller_belrator_crm_v1_LoginRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// GetTraderSecurity maps GetAccountRequest to TraderSecurityInfo. A caller can send the same
    /// GetAccountRequest it would send to GetAccount.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.GetAccountRequest, global::BelraTor.Contracts.Crm.V1.TraderSecurityInfo> __Method_GetTraderSecurity = new grpc::Method<global::BelraTor.Contracts.Crm.V1.GetAccountRequest, global::BelraTor.Contracts.Crm.V1.TraderSecurityInfo>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetTraderSecurity",
        __Marshaller_belrator_crm_v1_GetAccountRequest,
        __Marshaller_belrator_crm_v1_TraderSecurityInfo);

    /// <summary>
    /// BeginTraderTotp maps LoginRequest to TraderTotpSetup. No other call returns TraderTotpSetup.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.TraderTotpSetup> __Method_BeginTraderTotp = new grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.TraderTotpSetup>(
        grpc::MethodType.Unary,
        __ServiceName,
        "BeginTraderTotp",
        __Marshaller_belrator_crm_v1_LoginRequest,
        __Marshaller_belrator_crm_v1_TraderTotpSetup);

    /// <summary>
    /// ConfirmTraderTotp is the only call that takes TraderTotpCodeRequest. Its reply type,
    /// TraderTotpCodes, is also returned by BelraTorRecoveryCodes, so both calls hand back the
    /// same kind of code list.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.TraderTotpCodeRequest, global::BelraTor.Contracts.Crm.V1.TraderTotpCodes> __Method_ConfirmTraderTotp = new grpc::Method<global::BelraTor.Contracts.Crm.V1.TraderTotpCodeRequest, global::BelraTor.Contracts.Crm.V1.TraderTotpCodes>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ConfirmTraderTotp",
        __Marshaller_belrator_crm_v1_TraderTotpCodeRequest,
        __Marshaller_belrator_crm_v1_TraderTotpCodes);

    /// <summary>
    /// DisableTraderTotp has the type Method&lt;LoginRequest, CommandResult&gt;, as do
    /// RemoveInvestorPassword and RemovePropRule. The compiler cannot tell these three fields
    /// apart, so only their name strings keep the calls distinct.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_DisableTraderTotp = new grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DisableTraderTotp",
        __Marshaller_belrator_crm_v1_LoginRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// BelraTorRecoveryCodes takes only a LoginRequest and returns the same TraderTotpCodes type
    /// as ConfirmTraderTotp. A caller reading codes from either reply can use one handler for both.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.TraderTotpCodes> __Method_BelraTorRecoveryCodes = new grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.TraderTotpCodes>(
        grpc::MethodType.Unary,
        __ServiceName,
        "BelraTorRecoveryCodes",
        __Marshaller_belrator_crm_v1_LoginRequest,
        __Marshaller_belrator_crm_v1_TraderTotpCodes);

    /// <summary>
    /// UpdateProfile sends UpdateProfileRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.UpdateProfileRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_UpdateProfile = new grpc::Method<global::BelraTor.Contracts.Crm.V1.UpdateProfileRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateProfile",
        __Marshaller_belrator_crm_v1_UpdateProfileRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// Deposit is a Method&lt;MoneyRequest, CommandResult&gt;, the same type as Credit,
    /// ReserveWithdrawal and ReserveBeforePayout. A mix-up among these four fields compiles cleanly
    /// and would route the call to a different server handler.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.MoneyRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_Deposit = new grpc::Method<global::BelraTor.Contracts.Crm.V1.MoneyRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "Deposit",
        __Marshaller_belrator_crm_v1_MoneyRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// Credit shares the request and reply marshallers of Deposit; only the name "Credit" differs
    /// on the wire.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.MoneyRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_Credit = new grpc::Method<global::BelraTor.Contracts.Crm.V1.MoneyRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "Credit",
        __Marshaller_belrator_crm_v1_MoneyRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// ReserveWithdrawal also takes MoneyRequest. The follow-up calls CommitWithdrawal and
    /// ReleaseWithdrawal take SettleWithdrawalRequest instead.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.MoneyRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_ReserveWithdrawal = new grpc::Method<global::BelraTor.Contracts.Crm.V1.MoneyRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ReserveWithdrawal",
        __Marshaller_belrator_crm_v1_MoneyRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// ReserveBeforePayout is the fourth call built on MoneyRequest and CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.MoneyRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_ReserveBeforePayout = new grpc::Method<global::BelraTor.Contracts.Crm.V1.MoneyRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ReserveBeforePayout",
        __Marshaller_belrator_crm_v1_MoneyRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// CommitWithdrawal is a Method&lt;SettleWithdrawalRequest, CommandResult&gt;, the same type as
    /// ReleaseWithdrawal below.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SettleWithdrawalRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_CommitWithdrawal = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SettleWithdrawalRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CommitWithdrawal",
        __Marshaller_belrator_crm_v1_SettleWithdrawalRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// ReleaseWithdrawal differs from CommitWithdrawal only by the name string "ReleaseWithdrawal".
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SettleWithdrawalRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_ReleaseWithdrawal = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SettleWithdrawalRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ReleaseWithdrawal",
        __Marshaller_belrator_crm_v1_SettleWithdrawalRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// GetRequest takes GetRequestRequest but replies with CommandResult, the same reply type as
    /// the command calls, not with a list or info type.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.GetRequestRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_GetRequest = new grpc::Method<global::BelraTor.Contracts.Crm.V1.GetRequestRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetRequest",
        __Marshaller_belrator_crm_v1_GetRequestRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// ListDeals maps ListDealsRequest to DealList.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ListDealsRequest, global::BelraTor.Contracts.Crm.V1.DealList> __Method_ListDeals = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ListDealsRequest, global::BelraTor.Contracts.Crm.V1.DealList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListDeals",
        __Marshaller_belrator_crm_v1_ListDealsRequest,
        __Marshaller_belrator_crm_v1_DealList);

    /// <summary>
    /// ListEvents maps ListEventsRequest to EventList.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ListEventsRequest, global::BelraTor.Contracts.Crm.V1.EventList> __Method_ListEvents = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ListEventsRequest, global::BelraTor.Contracts.Crm.V1.EventList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListEvents",
        __Marshaller_belrator_crm_v1_ListEventsRequest,
        __Marshaller_belrator_crm_v1_EventList);

    /// <summary>
    /// SetPropRule sends SetPropRuleRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPropRuleRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_SetPropRule = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPropRuleRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetPropRule",
        __Marshaller_belrator_crm_v1_SetPropRuleRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// RemovePropRule takes the shared LoginRequest, not a type tied to prop rules, so its input
    /// changes whenever LoginRequest does.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_RemovePropRule = new grpc::Method<global::BelraTor.Contracts.Crm.V1.LoginRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RemovePropRule",
        __Marshaller_belrator_crm_v1_LoginRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// PayProp sends PropPayoutRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.PropPayoutRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_PayProp = new grpc::Method<global::BelraTor.Contracts.Crm.V1.PropPayoutRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "PayProp",
        __Marshaller_belrator_crm_v1_PropPayoutRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// GetPropRule maps the shared GetAccountRequest to PropRuleInfo.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.GetAccountRequest, global::BelraTor.Contracts.Crm.V1.PropRuleInfo> __Method_GetPropRule = new grpc::Method<global::BelraTor.Contracts.Crm.V1.GetAccountRequest, global::BelraTor.Contracts.Crm.V1.PropRuleInfo>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetPropRule",
        __Marshaller_belrator_crm_v1_GetAccountRequest,
        __Marshaller_belrator_crm_v1_PropRuleInfo);

    /// <summary>
    /// ListPropRules maps ListPropRulesRequest to PropRuleList.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ListPropRulesRequest, global::BelraTor.Contracts.Crm.V1.PropRuleList> __Method_ListPropRules = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ListPropRulesRequest, global::BelraTor.Contracts.Crm.V1.PropRuleList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListPropRules",
        __Marshaller_belrator_crm_v1_ListPropRulesRequest,
        __Marshaller_belrator_crm_v1_PropRuleList);

    /// <summary>
    /// SetPropNewsWindow sends SetPropNewsWindowRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPropNewsWindowRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_SetPropNewsWindow = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPropNewsWindowRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetPropNewsWindow",
        __Marshaller_belrator_crm_v1_SetPropNewsWindowRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// RemovePropNewsWindow takes its own RemovePropNewsWindowRequest and replies with
    /// CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.RemovePropNewsWindowRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_RemovePropNewsWindow = new grpc::Method<global::BelraTor.Contracts.Crm.V1.RemovePropNewsWindowRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RemovePropNewsWindow",
        __Marshaller_belrator_crm_v1_RemovePropNewsWindowRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// ListPropNewsWindows maps ListPropNewsWindowsRequest to PropNewsWindowList.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ListPropNewsWindowsRequest, global::BelraTor.Contracts.Crm.V1.PropNewsWindowList> __Method_ListPropNewsWindows = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ListPropNewsWindowsRequest, global::BelraTor.Contracts.Crm.V1.PropNewsWindowList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListPropNewsWindows",
        __Marshaller_belrator_crm_v1_ListPropNewsWindowsRequest,
        __Marshaller_belrator_crm_v1_PropNewsWindowList);

    /// <summary>
    /// SetPropTemplate sends SetPropTemplateRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPropTemplateRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_SetPropTemplate = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SetPropTemplateRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetPropTemplate",
        __Marshaller_belrator_crm_v1_SetPropTemplateRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// RemovePropTemplate takes its own RemovePropTemplateRequest and replies with CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.RemovePropTemplateRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_RemovePropTemplate = new grpc::Method<global::BelraTor.Contracts.Crm.V1.RemovePropTemplateRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RemovePropTemplate",
        __Marshaller_belrator_crm_v1_RemovePropTemplateRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// ListPropTemplates maps ListPropTemplatesRequest to PropTemplateList.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ListPropTemplatesRequest, global::BelraTor.Contracts.Crm.V1.PropTemplateList> __Method_ListPropTemplates = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ListPropTemplatesRequest, global::BelraTor.Contracts.Crm.V1.PropTemplateList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListPropTemplates",
        __Marshaller_belrator_crm_v1_ListPropTemplatesRequest,
        __Marshaller_belrator_crm_v1_PropTemplateList);

    /// <summary>
    /// ApplyPropTemplate sends ApplyPropTemplateRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ApplyPropTemplateRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_ApplyPropTemplate = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ApplyPropTemplateRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ApplyPropTemplate",
        __Marshaller_belrator_crm_v1_ApplyPropTemplateRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// The call name here is "LinkCopy", while its request type is CopyLinkRequest. Peers match the
    /// string "LinkCopy", not the type name.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.CopyLinkRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_LinkCopy = new grpc::Method<global::BelraTor.Contracts.Crm.V1.CopyLinkRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "LinkCopy",
        __Marshaller_belrator_crm_v1_CopyLinkRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// UnlinkCopy sends CopyUnlinkRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.CopyUnlinkRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_UnlinkCopy = new grpc::Method<global::BelraTor.Contracts.Crm.V1.CopyUnlinkRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UnlinkCopy",
        __Marshaller_belrator_crm_v1_CopyUnlinkRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// PauseCopy sends CopyPauseRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.CopyPauseRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_PauseCopy = new grpc::Method<global::BelraTor.Contracts.Crm.V1.CopyPauseRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "PauseCopy",
        __Marshaller_belrator_crm_v1_CopyPauseRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// SettleCopy sends CopySettleRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.CopySettleRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_SettleCopy = new grpc::Method<global::BelraTor.Contracts.Crm.V1.CopySettleRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SettleCopy",
        __Marshaller_belrator_crm_v1_CopySettleRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// GetCopyLink maps GetCopyLinkRequest to CopyLinkInfo.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.GetCopyLinkRequest, global::BelraTor.Contracts.Crm.V1.CopyLinkInfo> __Method_GetCopyLink = new grpc::Method<global::BelraTor.Contracts.Crm.V1.GetCopyLinkRequest, global::BelraTor.Contracts.Crm.V1.CopyLinkInfo>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetCopyLink",
        __Marshaller_belrator_crm_v1_GetCopyLinkRequest,
        __Marshaller_belrator_crm_v1_CopyLinkInfo);

    /// <summary>
    /// ListCopyLinks maps ListCopyLinksRequest to CopyLinkList.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ListCopyLinksRequest, global::BelraTor.Contracts.Crm.V1.CopyLinkList> __Method_ListCopyLinks = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ListCopyLinksRequest, global::BelraTor.Contracts.Crm.V1.CopyLinkList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListCopyLinks",
        __Marshaller_belrator_crm_v1_ListCopyLinksRequest,
        __Marshaller_belrator_crm_v1_CopyLinkList);

    /// <summary>
    /// GetCopyProvider is the fourth call whose request is GetAccountRequest; it returns
    /// CopyProviderInfo.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.GetAccountRequest, global::BelraTor.Contracts.Crm.V1.CopyProviderInfo> __Method_GetCopyProvider = new grpc::Method<global::BelraTor.Contracts.Crm.V1.GetAccountRequest, global::BelraTor.Contracts.Crm.V1.CopyProviderInfo>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetCopyProvider",
        __Marshaller_belrator_crm_v1_GetAccountRequest,
        __Marshaller_belrator_crm_v1_CopyProviderInfo);

    /// <summary>
    /// CreatePamm replies with the shared CommandResult, unlike CreateAccount, which has its own
    /// CreateAccountResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.CreatePammRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_CreatePamm = new grpc::Method<global::BelraTor.Contracts.Crm.V1.CreatePammRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreatePamm",
        __Marshaller_belrator_crm_v1_CreatePammRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// RequestPamm sends PammRequestRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.PammRequestRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_RequestPamm = new grpc::Method<global::BelraTor.Contracts.Crm.V1.PammRequestRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RequestPamm",
        __Marshaller_belrator_crm_v1_PammRequestRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// CancelPamm sends CancelPammRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.CancelPammRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_CancelPamm = new grpc::Method<global::BelraTor.Contracts.Crm.V1.CancelPammRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CancelPamm",
        __Marshaller_belrator_crm_v1_CancelPammRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// SettlePamm sends SettlePammRequest and receives CommandResult.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.SettlePammRequest, global::BelraTor.Contracts.Crm.V1.CommandResult> __Method_SettlePamm = new grpc::Method<global::BelraTor.Contracts.Crm.V1.SettlePammRequest, global::BelraTor.Contracts.Crm.V1.CommandResult>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SettlePamm",
        __Marshaller_belrator_crm_v1_SettlePammRequest,
        __Marshaller_belrator_crm_v1_CommandResult);

    /// <summary>
    /// GetPamm maps GetPammRequest to PammInfo.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.GetPammRequest, global::BelraTor.Contracts.Crm.V1.PammInfo> __Method_GetPamm = new grpc::Method<global::BelraTor.Contracts.Crm.V1.GetPammRequest, global::BelraTor.Contracts.Crm.V1.PammInfo>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetPamm",
        __Marshaller_belrator_crm_v1_GetPammRequest,
        __Marshaller_belrator_crm_v1_PammInfo);

    /// <summary>
    /// ListPamm maps ListPammRequest to PammList. It is the last field, so a new Method can go here
    /// and still read every marshaller above it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::BelraTor.Contracts.Crm.V1.ListPammRequest, global::BelraTor.Contracts.Crm.V1.PammList> __Method_ListPamm = new grpc::Method<global::BelraTor.Contracts.Crm.V1.ListPammRequest, global::BelraTor.Contracts.Crm.V1.PammList>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListPamm",
        __Marshaller_belrator_crm_v1_ListPammRequest,
        __Marshaller_belrator_crm_v1_PammList);
  }
}
#endregion
