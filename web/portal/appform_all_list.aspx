<%@ Page Language="C#" Inherits="Portal.Portal.appform_all_list" %>
<%@ Register TagPrefix="uc" Namespace="Portal.UserControls" Assembly="Portal.WebForms" %>
<asp:Content ContentPlaceHolderID="main" runat="server">
    <script>
        function ids() { var a = []; document.querySelectorAll('input[name=cb]:checked').forEach(function (c) { a.push(c.value); }); document.getElementById('hf_ids').value = a.join(','); return a.length > 0; }
    </script>
    <uc:Menu ID="Menu1" runat="server" />
    <input type="hidden" id="hf_ids" name="hf_ids" />
    申请人 <asp:TextBox ID="txt_username" runat="server" /> 单号 <asp:TextBox ID="txt_orderno" runat="server" /> 标题 <asp:TextBox ID="txt_title" runat="server" />
    <asp:Button ID="btn_search" runat="server" Text="搜索" />
    <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false" AllowPaging="true" PageSize="20">
        <Columns>
            <asp:TemplateField><ItemTemplate><input type="checkbox" name="cb" value="<%# Eval("id") %>" /></ItemTemplate></asp:TemplateField>
            <asp:BoundField DataField="orderno" HeaderText="单号" />
            <asp:BoundField DataField="title" HeaderText="标题" />
            <asp:BoundField DataField="username" HeaderText="申请人" />
            <asp:BoundField DataField="createdate" HeaderText="日期" DataFormatString="{0:yyyy-MM-dd}" />
            <asp:TemplateField HeaderText="已满"><ItemTemplate><%# Eval("isfull").ToString() == "1" ? "是" : "否" %></ItemTemplate></asp:TemplateField>
            <asp:TemplateField HeaderText="审批状态"><ItemTemplate><%# auditstatus(Eval("auditstatus"), Eval("process")) %> <a href="audit/auditlogs.aspx?id=<%# Eval("id") %>">记录</a></ItemTemplate></asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:Entity %>"
        SelectCommand="select id, orderno, title, username, createdate, isfull, process, auditstatus from v_pagevote where isdelete=0 and (@username='' or username like N'%'+@username+'%') and (@orderno='' or orderno like N'%'+@orderno+'%') and (@title='' or title like N'%'+@title+'%') order by id desc">
        <SelectParameters>
            <asp:ControlParameter Name="username" ControlID="txt_username" PropertyName="Text" ConvertEmptyStringToNull="false" />
            <asp:ControlParameter Name="orderno" ControlID="txt_orderno" PropertyName="Text" ConvertEmptyStringToNull="false" />
            <asp:ControlParameter Name="title" ControlID="txt_title" PropertyName="Text" ConvertEmptyStringToNull="false" />
        </SelectParameters>
    </asp:SqlDataSource>
    <asp:Button ID="btn_del" runat="server" Text="删除" OnClick="btn_del_Click" OnClientClick="return ids() && confirm('删除选中申请？');" />
    <asp:Button ID="btn_isfull" runat="server" Text="设为已满" OnClick="btn_isfull_Click" OnClientClick="return ids();" />
    <asp:Button ID="btn_isnotfull" runat="server" Text="设为未满" OnClick="btn_isnotfull_Click" OnClientClick="return ids();" />
</asp:Content>
