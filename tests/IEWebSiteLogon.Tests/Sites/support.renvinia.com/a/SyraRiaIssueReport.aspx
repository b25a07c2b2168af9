<form>
<input id="st" name="dnn$ctr3008$DynamicForms$TBR_GUIDb2dece6a-73e7-4830-b6e5-7a5b783f9f1cFPSensorType">
<input id="l" name="dnn$ctr3008$DynamicForms$TBR_GUID3b476dc1-b5fc-4599-8da2-b0383c36b3e6Language">
<input id="d" name="dnn$ctr3008$DynamicForms$TBR_GUIDfbd4c0b7-f35d-41b3-954a-d0c7d277c1fcDate">
<input id="v" name="dnn$ctr3008$DynamicForms$TBR_GUID7e5593f0-f1cc-4f38-80bb-dfa9b0fa157eTSVersion">
<input id="dv" name="dnn$ctr3008$DynamicForms$TBR_GUID4dc48432-52e0-403c-b397-ca1362e67deaFPDriverversion">
<input id="b" name="dnn$ctr3008$DynamicForms$TBR_GUIDc8b9bad0-577a-4e3d-8a98-3e4c32af3025Browser">
<input id="os" name="dnn$ctr3008$DynamicForms$TBR_GUID35b8b7a5-ba94-4848-bd4a-e330a9ef6b22OS">
<input id="u" name="dnn$ctr3008$DynamicForms$TBR_GUID9d49b066-a938-4f10-9548-a3dc6f6b4760URL" value="http://support.renvinia.com/">
</form>
