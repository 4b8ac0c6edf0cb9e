// Stand-in for the app's back-end service, which this machine cannot have: the /api routes that
// the app's services call, each answered from the data in the Store. The signed-in user of a
// request is HttpContext.Items["User"] (set by Server.SignIn). Error bodies are plain text.
using System.Globalization;

namespace Backend;

internal static class Api
{
    public static void Map(WebApplication app, Store db)
    {
        var api = app.MapGroup("/api");
        MapSignIn(api, db);
        MapOrganisation(api, db);
        MapProjects(api, db);
        MapActivities(api, db);
        MapHours(api, db);
        MapApproval(api, db);
        MapMaterials(api, db);
        MapTimer(api, db);
        MapTryOut(api, db);
    }

    // ---- helpers ---------------------------------------------------------------------------

    private static User Me(HttpContext ctx) => (User)ctx.Items["User"];
    private static IResult Bad(string reason) => Results.Text(reason, statusCode: 400);
    private static IResult Forbidden(string reason) => Results.Text(reason, statusCode: 403);
    private static IResult NotFound(string reason) => Results.Text(reason, statusCode: 404);
    private static IResult NotYourOrganisation() => Forbidden("That organisation is not yours.");

    /// <summary>A user may act for themselves; admins and approvers for anyone of their organisation.</summary>
    private static bool MayActFor(User me, User user) =>
        user != null && user.OrganisationId == me.OrganisationId && (user.Id == me.Id || me.CanApprove);

    private static bool IsOwnProject(Store db, User me, Guid projectId) => db.OrganisationOfProject(projectId) == me.OrganisationId;

    /// <summary>Days in routes are month-day-year, unpadded: 7 March 2024 is "3-7-2024".</summary>
    private static bool TryParseDay(string text, out DateTime day) =>
        DateTime.TryParseExact(text, "M-d-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out day);

    /// <summary>A time as the app's local clock reads it, without a zone (as the app sends and reads dates).</summary>
    private static DateTime Plain(DateTime time) =>
        DateTime.SpecifyKind(time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time, DateTimeKind.Unspecified);

    private static DateTime Now => Plain(DateTime.Now);
    private static Guid? NullIfEmpty(Guid? id) => id == Guid.Empty ? null : id;
    private static bool Dutch(string culture) => string.Equals(culture, "nl", StringComparison.OrdinalIgnoreCase);
    private static IOrderedEnumerable<T> ByName<T>(IEnumerable<T> items, Func<T, string> name) =>
        items.OrderBy(name, StringComparer.CurrentCultureIgnoreCase);

    // ---- sign-in and user ------------------------------------------------------------------

    private static void MapSignIn(RouteGroupBuilder api, Store db)
    {
        api.MapGet("/Login2", (HttpContext ctx) =>
        {
            var me = Me(ctx);
            var organisation = db.OrganisationOf(me);
            return Results.Ok(new
            {
                Id = me.UserId,
                me.Name,
                me.Email,
                Organisation = organisation.Name,
                OrganisationId = organisation.Id,
                me.Role,
                organisation.HourlyRatesEnabled,
                me.TwoFactorEnabled,
            });
        });

        api.MapGet("/Login/VerifyTwoAuthCode/{code}", (string code, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (!me.TwoFactorEnabled || code?.Trim() != me.TwoFactorCode)
                return Results.Text("The second-factor code is not valid.", statusCode: 401);
            var token = Server.NewToken();
            db.TwoFactorTokens[token] = me.Id;
            return Results.Ok(token);
        });

        api.MapGet("/Login/VerifyTwoAuthCredential/{token}", (string token, HttpContext ctx) =>
            db.TwoFactorTokens.TryGetValue(token, out var owner) && owner == Me(ctx).Id
                ? Results.Ok(true)
                : Results.Text("The second-factor token is not valid.", statusCode: 401));
    }

    // ---- organisation ----------------------------------------------------------------------

    private static void MapOrganisation(RouteGroupBuilder api, Store db)
    {
        api.MapGet("/Organisation/{orgId:guid}", (Guid orgId, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (me.OrganisationId != orgId) return NotYourOrganisation();
            var o = db.OrganisationOf(me);
            return Results.Ok(new
            {
                o.Id, o.Name, o.TimerEnabled, o.DemoOrganisation, o.HourlyRatesEnabled, o.SubprojectsEnabled,
                o.OverlappingTimeEntriesNotAllowed, o.ActivityEntryRequired, o.DisplayFirstActivityAsDefault,
                o.SpecifyCostsPerMaterialEntry,
            });
        });

        api.MapGet("/Organisation/EndSubscription/{orgId:guid}", (Guid orgId, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (me.OrganisationId != orgId || !me.IsAdmin)
                return Forbidden("Only an admin of the organisation can end its subscription.");
            var organisation = db.OrganisationOf(me);
            if (organisation.DemoOrganisation)
                return Forbidden("The subscription of the demo organisation cannot be ended.");
            organisation.SubscriptionEnded = true;
            Server.RevokeTokens(db, organisation.Id);
            return Results.Ok(true);
        });

        api.MapGet("/HourlyRates/{orgId:guid}", (Guid orgId, HttpContext ctx) =>
            Me(ctx).OrganisationId != orgId
                ? NotYourOrganisation()
                : Results.Ok(db.HourlyRates.Where(r => r.OrganisationId == orgId).Select(r => new { r.Id, r.Name })));
    }

    // ---- projects --------------------------------------------------------------------------

    private static void MapProjects(RouteGroupBuilder api, Store db)
    {
        IEnumerable<Project> ProjectsOf(Guid orgId) => ByName(db.Projects.Where(p => p.OrganisationId == orgId), p => p.Name);

        api.MapGet("/Projects/{orgId:guid}", (Guid orgId, HttpContext ctx) =>
            Me(ctx).OrganisationId != orgId
                ? NotYourOrganisation()
                : Results.Ok(ProjectsOf(orgId).Where(p => p.Active).Select(p => new { p.Id, p.Name })));

        api.MapGet("/Projects2/{orgId:guid}", (Guid orgId, HttpContext ctx) =>
            Me(ctx).OrganisationId != orgId
                ? NotYourOrganisation()
                : Results.Ok(ProjectsOf(orgId).Select(p => new
                {
                    p.Id, p.Name, p.OrganisationId, p.Active, p.DisplayInReports, p.Description,
                    Activities = ByName(db.Activities.Where(a => a.ProjectId == p.Id), a => a.Name)
                        .Select(a => new { ActivityName = a.Name }),
                })));

        api.MapGet("/ParentProjects/{orgId:guid}", (Guid orgId, HttpContext ctx) =>
            Me(ctx).OrganisationId != orgId
                ? NotYourOrganisation()
                : Results.Ok(ProjectsOf(orgId).Where(p => p.Active && p.ParentProjectId == null).Select(p => new { p.Id, p.Name })));

        api.MapGet("/SubProjects/{projectId:guid}", (Guid projectId, HttpContext ctx) =>
            !IsOwnProject(db, Me(ctx), projectId)
                ? NotFound("Unknown project.")
                : Results.Ok(ByName(db.Projects.Where(p => p.Active && p.ParentProjectId == projectId), p => p.Name)
                    .Select(p => new { p.Id, p.Name })));

        api.MapPost("/Projects2/Save", (Project input, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (!me.IsAdmin) return Forbidden("Only an admin can manage projects.");
            if (string.IsNullOrWhiteSpace(input?.Name)) return Bad("A project needs a name.");
            if (input.OrganisationId != Guid.Empty && input.OrganisationId != me.OrganisationId) return NotYourOrganisation();
            var project = db.FindProject(input.Id);
            if (project != null && project.OrganisationId != me.OrganisationId) return NotYourOrganisation();
            if (project == null)
            {
                if (input.ParentProjectId is Guid parent && !IsOwnProject(db, me, parent)) return Bad("Unknown parent project.");
                project = new Project
                {
                    Id = input.Id == Guid.Empty ? Guid.NewGuid() : input.Id,
                    OrganisationId = me.OrganisationId,
                    ParentProjectId = input.ParentProjectId,
                };
                db.Projects.Add(project);
            }
            project.Name = input.Name;
            project.Description = input.Description;
            project.Active = input.Active;
            project.DisplayInReports = input.DisplayInReports;
            return Results.Ok(project);
        });

        api.MapDelete("/Projects2/Delete/{culture}/{id:guid}", (string culture, Guid id, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (!me.IsAdmin) return Forbidden("Only an admin can manage projects.");
            if (!IsOwnProject(db, me, id)) return NotFound("Unknown project.");
            // The project with its sub-projects.
            var ids = db.Projects.Where(p => p.Id == id || p.ParentProjectId == id).Select(p => p.Id).ToHashSet();
            var booked = db.HoursEntries.Any(h => ids.Contains(h.ProjectId) || h.ParentProjectId is Guid parent && ids.Contains(parent))
                || db.MaterialsEntries.Any(m => ids.Contains(m.ProjectId))
                || db.Timers.Any(t => ids.Contains(t.ProjectId));
            if (booked)
                return Results.Ok(new
                {
                    Success = false,
                    Message = Dutch(culture)
                        ? "Het project kan niet worden verwijderd, omdat er uren of materialen op geboekt zijn."
                        : "The project cannot be deleted because hours or materials are booked on it.",
                });
            db.Activities.RemoveAll(a => ids.Contains(a.ProjectId));
            db.Projects.RemoveAll(p => ids.Contains(p.Id));
            return Results.Ok(new { Success = true, Message = (string)null });
        });
    }

    // ---- activities ------------------------------------------------------------------------

    private static void MapActivities(RouteGroupBuilder api, Store db)
    {
        IEnumerable<Activity> ActivitiesOf(Guid projectId) => ByName(db.Activities.Where(a => a.ProjectId == projectId), a => a.Name);
        object Short(Activity a) => new { a.Id, a.ProjectId, a.Name };

        api.MapGet("/Activities/{projectId:guid}", (Guid projectId, HttpContext ctx) =>
            !IsOwnProject(db, Me(ctx), projectId)
                ? NotFound("Unknown project.")
                : Results.Ok(ActivitiesOf(projectId).Where(a => a.Active).Select(Short)));

        // A sub-project's activities are those of its parent project.
        api.MapGet("/ActivitiesSubProject/{projectId:guid}", (Guid projectId, HttpContext ctx) =>
            !IsOwnProject(db, Me(ctx), projectId)
                ? NotFound("Unknown project.")
                : Results.Ok(ActivitiesOf(db.FindProject(projectId).ParentProjectId ?? projectId).Where(a => a.Active).Select(Short)));

        api.MapGet("/Activities2/{projectId:guid}", (Guid projectId, HttpContext ctx) =>
            !IsOwnProject(db, Me(ctx), projectId)
                ? NotFound("Unknown project.")
                : Results.Ok(ActivitiesOf(projectId).Select(a => new { a.Id, a.ProjectId, a.Name, a.Active, a.DisplayInReports, a.Description })));

        api.MapPost("/Activities2/Save", (Activity input, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (!me.IsAdmin) return Forbidden("Only an admin can manage activities.");
            if (string.IsNullOrWhiteSpace(input?.Name)) return Bad("An activity needs a name.");
            if (!IsOwnProject(db, me, input.ProjectId)) return Bad("Unknown project.");
            var activity = db.FindActivity(input.Id);
            if (activity != null && !IsOwnProject(db, me, activity.ProjectId)) return NotYourOrganisation();
            if (activity == null)
            {
                activity = new Activity { Id = input.Id == Guid.Empty ? Guid.NewGuid() : input.Id };
                db.Activities.Add(activity);
            }
            activity.ProjectId = input.ProjectId;
            activity.Name = input.Name;
            activity.Description = input.Description;
            activity.Active = input.Active;
            activity.DisplayInReports = input.DisplayInReports;
            return Results.Ok(activity);
        });

        api.MapDelete("/Activities2/Delete/{culture}/{id:guid}", (string culture, Guid id, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (!me.IsAdmin) return Forbidden("Only an admin can manage activities.");
            var activity = db.FindActivity(id);
            if (activity == null || !IsOwnProject(db, me, activity.ProjectId)) return NotFound("Unknown activity.");
            if (db.HoursEntries.Any(h => h.ActivityId == id) || db.Timers.Any(t => t.ActivityId == id))
                return Results.Ok(new
                {
                    Success = false,
                    Message = Dutch(culture)
                        ? "De activiteit kan niet worden verwijderd, omdat er uren op geboekt zijn."
                        : "The activity cannot be deleted because hours are booked on it.",
                });
            db.Activities.Remove(activity);
            return Results.Ok(new { Success = true, Message = (string)null });
        });
    }

    // ---- hours -----------------------------------------------------------------------------

    private static void MapHours(RouteGroupBuilder api, Store db)
    {
        api.MapPost("/HoursEntry", (HoursEntry input, HttpContext ctx) => SaveHours(db, Me(ctx), input));
        api.MapPut("/HoursEntry", (HoursEntry input, HttpContext ctx) => SaveHours(db, Me(ctx), input));

        api.MapGet("/HoursEntry/{userId}/{date}", (string userId, string date, HttpContext ctx) =>
        {
            var user = db.FindUser(userId);
            if (!MayActFor(Me(ctx), user)) return Forbidden("You may not see the hours of this user.");
            if (!TryParseDay(date, out var day)) return Bad("The day must be given as month-day-year, e.g. 3-7-2024.");
            return Results.Ok(db.HoursEntries
                .Where(h => h.ApplicationUserId == user.UserId && h.Date.Date == day)
                .OrderBy(h => h.StartTime ?? DateTime.MaxValue).ThenBy(h => h.EntryCreated)
                .Select(db.WithNames));
        });

        api.MapGet("/HoursEntry/isinapprovedperiod/{userId}/{date}", (string userId, string date, HttpContext ctx) =>
        {
            var user = db.FindUser(userId);
            if (!MayActFor(Me(ctx), user)) return Forbidden("You may not see the hours of this user.");
            if (!TryParseDay(date, out var day)) return Bad("The day must be given as month-day-year, e.g. 3-7-2024.");
            return Results.Ok(db.IsInApprovedPeriod(user.Id, day));
        });

        api.MapDelete("/HoursEntry/{id}", (string id, HttpContext ctx) =>
        {
            var entry = Guid.TryParse(id, out var guid) ? db.HoursEntries.FirstOrDefault(h => h.Id == guid) : null;
            if (entry == null) return NotFound($"There is no hours entry with id {id}.");
            var user = db.FindUser(entry.ApplicationUserId);
            if (!MayActFor(Me(ctx), user)) return Forbidden("You may not delete the hours of this user.");
            if (db.IsInApprovedPeriod(user.Id, entry.Date)) return Bad("The hours of this day are approved and cannot be changed.");
            db.HoursEntries.Remove(entry);
            return Results.Ok(true);
        });
    }

    /// <summary>Stores a new entry or replaces the one with the same Id.</summary>
    private static IResult SaveHours(Store db, User me, HoursEntry input)
    {
        if (input == null) return Bad("No hours entry was sent.");
        var user = string.IsNullOrEmpty(input.ApplicationUserId) ? me : db.FindUser(input.ApplicationUserId);
        if (!MayActFor(me, user)) return Forbidden("You may not book hours for this user.");
        var project = db.FindProject(input.ProjectId);
        if (project == null || project.OrganisationId != me.OrganisationId) return Bad("Unknown project.");
        if (NullIfEmpty(input.ActivityId) is Guid activityId && !IsOwnProject(db, me, db.FindActivity(activityId)?.ProjectId ?? Guid.Empty))
            return Bad("Unknown activity.");
        if (NullIfEmpty(input.HourlyRateId) is Guid rateId && !db.HourlyRates.Any(r => r.Id == rateId && r.OrganisationId == me.OrganisationId))
            return Bad("Unknown hourly rate.");

        var existing = db.HoursEntries.FirstOrDefault(h => h.Id == input.Id && input.Id != Guid.Empty);
        var existingUser = existing == null ? null : db.FindUser(existing.ApplicationUserId);
        if (existing != null && !MayActFor(me, existingUser)) return Forbidden("You may not change the hours of this user.");

        var entry = input.Copy();
        entry.Id = input.Id == Guid.Empty ? Guid.NewGuid() : input.Id;
        entry.ApplicationUserId = user.UserId;
        entry.ParentProjectId = project.ParentProjectId;
        entry.ActivityId = NullIfEmpty(input.ActivityId);
        entry.HourlyRateId = NullIfEmpty(input.HourlyRateId);
        entry.Date = Plain(input.Date).Date;
        entry.StartTime = input.StartTime is DateTime start ? Plain(start) : null;
        entry.EndTime = input.EndTime is DateTime end ? Plain(end) : null;
        entry.EntryCreated = input.EntryCreated == default ? Now : Plain(input.EntryCreated);
        entry.ProjectName = entry.ParentProjectName = entry.ActivityName = entry.HourlyRateName = null;

        if (db.IsInApprovedPeriod(user.Id, entry.Date) || existing != null && db.IsInApprovedPeriod(existingUser.Id, existing.Date))
            return Bad("The hours of this day are approved and cannot be changed.");
        if (db.OrganisationOf(me).OverlappingTimeEntriesNotAllowed && entry.StartTime.HasValue && entry.EndTime.HasValue
            && db.HoursEntries.Any(h => h.Id != entry.Id && h.ApplicationUserId == entry.ApplicationUserId && h.Date == entry.Date
                                        && h.StartTime < entry.EndTime && h.EndTime > entry.StartTime))
            return Bad("The times overlap another entry of that day, which this organisation does not allow.");

        if (existing != null) db.HoursEntries[db.HoursEntries.IndexOf(existing)] = entry;
        else db.HoursEntries.Add(entry);
        return Results.Ok(db.WithNames(entry));
    }

    // ---- approval --------------------------------------------------------------------------

    private static void MapApproval(RouteGroupBuilder api, Store db)
    {
        api.MapGet("/CanApprove/{userId}", (string userId, HttpContext ctx) =>
        {
            var user = db.FindUser(userId);
            return user == null || user.OrganisationId != Me(ctx).OrganisationId
                ? Forbidden("That user is not of your organisation.")
                : Results.Ok(user.CanApprove);
        });

        api.MapGet("/ApprovedPeriods/{orgId:guid}", (Guid orgId, HttpContext ctx) =>
            Me(ctx).OrganisationId != orgId
                ? NotYourOrganisation()
                : Results.Ok(db.ApprovedPeriods.Where(p => p.OrganisationId == orgId).OrderByDescending(p => p.StartDate)
                    .Select(p => new { p.Id, p.Comment, p.StartDate, p.EndDate })));

        api.MapGet("/GetUsersForApproval/{periodId:guid}", (Guid periodId, HttpContext ctx) =>
        {
            var me = Me(ctx);
            var period = db.ApprovedPeriods.FirstOrDefault(p => p.Id == periodId && p.OrganisationId == me.OrganisationId);
            if (period == null) return NotFound("Unknown period.");
            if (!me.CanApprove) return Forbidden("Only approvers can see the hours for approval.");
            var subprojects = db.OrganisationOf(me).SubprojectsEnabled;
            return Results.Ok(ByName(db.Users.Where(u => u.OrganisationId == me.OrganisationId), u => u.Name).Select(u =>
            {
                var entries = db.HoursEntries.Where(h => h.ApplicationUserId == u.UserId && period.Contains(h.Date)).ToList();
                return new
                {
                    u.Id,
                    UserName = u.Name,
                    Approved = period.ApprovedUserIds.Contains(u.Id),
                    TotalTime = Store.HoursMinutes(entries.Sum(h => h.TotalMinutes)),
                    FormattedContractHours = Store.HoursMinutes((int)Math.Round(u.ContractHours * 60)),
                    // One of the two: with sub-projects the parent-project totals, else the project totals.
                    Projects = subprojects ? new List<object>() : ProjectTotals(db, entries),
                    ParentProjects = subprojects
                        ? ByName(entries.GroupBy(h => h.ParentProjectId ?? h.ProjectId), g => db.FindProject(g.Key)?.Name)
                            .Select(g => (object)new
                            {
                                db.FindProject(g.Key)?.Name,
                                ProjectTotalTime = Store.HoursMinutes(g.Sum(h => h.TotalMinutes)),
                                SubProjects = ProjectTotals(db, g),
                            }).ToList()
                        : new List<object>(),
                };
            }).ToList());
        });

        api.MapPost("/Approve/{periodId:guid}/{userId:guid}", (Guid periodId, Guid userId, HttpContext ctx) =>
            SetApproval(db, Me(ctx), periodId, userId, approved: true));
        api.MapPost("/UnApprove/{periodId:guid}/{userId:guid}", (Guid periodId, Guid userId, HttpContext ctx) =>
            SetApproval(db, Me(ctx), periodId, userId, approved: false));
    }

    /// <summary>Per project: its total and, per activity, the activity's total ("" for no activity).</summary>
    private static List<object> ProjectTotals(Store db, IEnumerable<HoursEntry> entries) =>
        ByName(entries.GroupBy(h => h.ProjectId), g => db.FindProject(g.Key)?.Name).Select(g => (object)new
        {
            db.FindProject(g.Key)?.Name,
            ProjectTotalTime = Store.HoursMinutes(g.Sum(h => h.TotalMinutes)),
            Activities = ByName(g.GroupBy(h => h.ActivityId), a => db.FindActivity(a.Key)?.Name ?? "").Select(a => new
            {
                Name = db.FindActivity(a.Key)?.Name ?? "",
                TotalTime = Store.HoursMinutes(a.Sum(h => h.TotalMinutes)),
            }).ToList(),
        }).ToList();

    private static IResult SetApproval(Store db, User me, Guid periodId, Guid userId, bool approved)
    {
        if (!me.CanApprove) return Forbidden("Only approvers can approve hours.");
        var period = db.ApprovedPeriods.FirstOrDefault(p => p.Id == periodId && p.OrganisationId == me.OrganisationId);
        if (period == null) return NotFound("Unknown period.");
        if (db.FindUser(userId.ToString())?.OrganisationId != me.OrganisationId) return NotFound("Unknown user.");
        period.ApprovedUserIds.Remove(userId);
        if (approved) period.ApprovedUserIds.Add(userId);
        return Results.Ok(true);
    }

    // ---- materials -------------------------------------------------------------------------

    private static void MapMaterials(RouteGroupBuilder api, Store db)
    {
        object Unit(MaterialUnit m) => new { m.Id, m.Name, m.Active };

        api.MapGet("/MaterialUnits/{orgId:guid}", (Guid orgId, HttpContext ctx) =>
            Me(ctx).OrganisationId != orgId
                ? NotYourOrganisation()
                : Results.Ok(ByName(db.MaterialUnits.Where(m => m.OrganisationId == orgId && m.Active), m => m.Name).Select(Unit)));

        api.MapGet("/MaterialUnit/{id:guid}", (Guid id, HttpContext ctx) =>
        {
            var unit = db.MaterialUnits.FirstOrDefault(m => m.Id == id && m.OrganisationId == Me(ctx).OrganisationId);
            return unit == null ? NotFound("Unknown material unit.") : Results.Ok(Unit(unit));
        });

        api.MapPost("/MaterialsEntry", (MaterialsEntry input, HttpContext ctx) => SaveMaterials(db, Me(ctx), input));
        api.MapPut("/MaterialsEntry", (MaterialsEntry input, HttpContext ctx) => SaveMaterials(db, Me(ctx), input));

        // All entries of the project (every user's); the user must be of the caller's organisation.
        api.MapGet("/MaterialsEntry/{userId}/{projectId:guid}", (string userId, Guid projectId, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (db.FindUser(userId)?.OrganisationId != me.OrganisationId) return Forbidden("That user is not of your organisation.");
            if (!IsOwnProject(db, me, projectId)) return NotFound("Unknown project.");
            return Results.Ok(db.MaterialsEntries.Where(m => m.ProjectId == projectId)
                .OrderByDescending(m => m.Date).ThenByDescending(m => m.EntryCreated).Select(db.WithNames));
        });

        api.MapDelete("/MaterialsEntry/{id}", (string id, HttpContext ctx) =>
        {
            var me = Me(ctx);
            var entry = Guid.TryParse(id, out var guid) ? db.MaterialsEntries.FirstOrDefault(m => m.Id == guid) : null;
            if (entry == null || !IsOwnProject(db, me, entry.ProjectId)) return NotFound($"There is no materials entry with id {id}.");
            if (entry.ApplicationUserId != me.UserId && !me.IsAdmin) return Forbidden("Only an admin or its owner may delete this entry.");
            db.MaterialsEntries.Remove(entry);
            return Results.Ok(true);
        });
    }

    /// <summary>Stores a new entry or replaces the one with the same Id (admins or the owner only).</summary>
    private static IResult SaveMaterials(Store db, User me, MaterialsEntry input)
    {
        if (input == null) return Bad("No materials entry was sent.");
        var user = string.IsNullOrEmpty(input.ApplicationUserId) ? me : db.FindUser(input.ApplicationUserId);
        if (user == null || user.OrganisationId != me.OrganisationId || user.Id != me.Id && !me.IsAdmin)
            return Forbidden("You may not book materials for this user.");
        if (!IsOwnProject(db, me, input.ProjectId)) return Bad("Unknown project.");
        if (!db.MaterialUnits.Any(m => m.Id == input.MaterialUnitId && m.OrganisationId == me.OrganisationId))
            return Bad("Unknown material unit.");
        var existing = db.MaterialsEntries.FirstOrDefault(m => m.Id == input.Id && input.Id != Guid.Empty);
        if (existing != null && (!IsOwnProject(db, me, existing.ProjectId) || existing.ApplicationUserId != me.UserId && !me.IsAdmin))
            return Forbidden("Only an admin or its owner may change this entry.");

        var entry = input.Copy();
        entry.Id = input.Id == Guid.Empty ? Guid.NewGuid() : input.Id;
        entry.ApplicationUserId = user.UserId;
        entry.Date = Plain(input.Date).Date;
        entry.EntryCreated = input.EntryCreated == default ? Now : Plain(input.EntryCreated);
        entry.MaterialUnitName = entry.UserName = null;

        if (existing != null) db.MaterialsEntries[db.MaterialsEntries.IndexOf(existing)] = entry;
        else db.MaterialsEntries.Add(entry);
        return Results.Ok(db.WithNames(entry));
    }

    // ---- timer -----------------------------------------------------------------------------

    private static void MapTimer(RouteGroupBuilder api, Store db)
    {
        Timer Find(Guid id, User me) => db.Timers.FirstOrDefault(t => t.Id == id && t.ApplicationUserId == me.UserId);
        IResult Unknown() => NotFound("There is no such timer of yours.");

        api.MapPost("/Timer", (Timer input, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (input == null) return Bad("No timer was sent.");
            if (db.Timers.Any(t => t.ApplicationUserId == me.UserId)) return Results.Text("Your timer is running already.", statusCode: 409);
            var project = db.FindProject(input.ProjectId);
            if (project == null || project.OrganisationId != me.OrganisationId || !project.Active) return Bad("Unknown or inactive project.");
            if (NullIfEmpty(input.ActivityId) is Guid activityId && db.FindActivity(activityId) == null) return Bad("Unknown activity.");
            var now = Now;
            if (db.IsInApprovedPeriod(me.Id, now)) return Bad("Today lies in an approved period.");

            var timerId = input.Id == Guid.Empty ? Guid.NewGuid() : input.Id;
            var first = input.TimerIntervals?.FirstOrDefault();
            // The first interval starts when the app says it did (its local clock), or now.
            var start = first == null || first.StartTime == default || Plain(first.StartTime) > now ? now : Plain(first.StartTime);
            db.Timers.Add(new Timer
            {
                Id = timerId,
                ApplicationUserId = me.UserId,
                ProjectId = project.Id,
                ActivityId = NullIfEmpty(input.ActivityId),
                HourlyRateId = NullIfEmpty(input.HourlyRateId),
                State = TimerState.Running,
                Created = DateTime.UtcNow,
                TimerIntervals = { new TimerInterval { Id = first?.Id ?? Guid.NewGuid(), TimerId = timerId, StartTime = start } },
            });
            return Results.Ok(true);
        });

        // The user's timer, or an empty one (all-zero Id) when there is none.
        api.MapGet("/Timer/{userId}", (string userId, HttpContext ctx) =>
        {
            var user = db.FindUser(userId);
            if (!MayActFor(Me(ctx), user)) return Forbidden("You may not see the timer of this user.");
            var timer = db.Timers.FirstOrDefault(t => t.ApplicationUserId == user.UserId);
            if (timer == null) return Results.Ok(new Timer { State = TimerState.Finished, Progress = "00:00:00" });
            timer.Progress = Progress(timer.Elapsed(Now));
            return Results.Ok(timer);
        });

        api.MapGet("/Timer/GetProgress/{id:guid}", (Guid id, HttpContext ctx) =>
            Find(id, Me(ctx)) is Timer timer ? Results.Ok(Progress(timer.Elapsed(Now))) : Unknown());

        api.MapPost("/Timer/Pause/{id:guid}", (Guid id, HttpContext ctx) =>
        {
            if (Find(id, Me(ctx)) is not Timer timer) return Unknown();
            foreach (var interval in timer.TimerIntervals.Where(i => i.IsOpen)) interval.EndTime = Now;
            timer.State = TimerState.Paused;
            return Results.Ok(true);
        });

        api.MapPost("/Timer/Continue/{id:guid}", (Guid id, HttpContext ctx) =>
        {
            if (Find(id, Me(ctx)) is not Timer timer) return Unknown();
            if (timer.State == TimerState.Paused)
                timer.TimerIntervals.Add(new TimerInterval { Id = Guid.NewGuid(), TimerId = timer.Id, StartTime = Now });
            timer.State = TimerState.Running;
            return Results.Ok(true);
        });

        api.MapPost("/Timer/Cancel/{id:guid}", (Guid id, HttpContext ctx) =>
        {
            if (Find(id, Me(ctx)) is not Timer timer) return Unknown();
            db.Timers.Remove(timer);
            return Results.Ok(true);
        });

        // Books the timer's time as an hours entry on the day it started, then removes it.
        api.MapPost("/Timer/Stop", (Timer input, HttpContext ctx) =>
        {
            var me = Me(ctx);
            if (input == null || Find(input.Id, me) is not Timer timer) return Unknown();
            var now = Now;
            foreach (var interval in timer.TimerIntervals.Where(i => i.IsOpen)) interval.EndTime = now;
            var elapsed = timer.Elapsed(now);
            var started = timer.TimerIntervals.Min(i => i.StartTime);
            var startMinute = started.Date.AddHours(started.Hour).AddMinutes(started.Minute);
            var entry = new HoursEntry
            {
                Id = Guid.NewGuid(),
                ApplicationUserId = me.UserId,
                ProjectId = timer.ProjectId,
                ParentProjectId = db.FindProject(timer.ProjectId)?.ParentProjectId,
                ActivityId = timer.ActivityId,
                HourlyRateId = timer.HourlyRateId,
                Hours = (int)elapsed.TotalHours,
                Minutes = elapsed.Minutes,
                Date = started.Date,
                StartTime = input.StoreStartEndTime ? startMinute : null,
                EndTime = input.StoreStartEndTime ? startMinute.AddHours((int)elapsed.TotalHours).AddMinutes(elapsed.Minutes) : null,
                Travel = input.Travel,
                Comment = string.IsNullOrEmpty(input.Comment) ? timer.Comment : input.Comment,
                TimeZone = input.TimeZone,
                UtcTimeOffSet = input.UtcTimeOffSet,
                EntryCreated = now,
            };
            db.HoursEntries.Add(entry);
            db.Timers.Remove(timer);
            return Results.Ok(db.WithNames(entry));
        });
    }

    private static string Progress(TimeSpan elapsed) =>
        $"{(int)elapsed.TotalHours:00}:{elapsed.Minutes:00}:{elapsed.Seconds:00}";

    // ---- trial sign-up ---------------------------------------------------------------------

    /// <summary>
    /// PUT /api/TryOut/ (no sign-in): a new organisation named after Company, its Admin user and
    /// a project with the activities given. Refusals carry their reason as the reason phrase.
    /// </summary>
    private static void MapTryOut(RouteGroupBuilder api, Store db)
    {
        api.MapPut("/TryOut", (TryOutInfo info) =>
        {
            if (info == null || new[] { info.Name, info.Email, info.Company, info.Password, info.Project }.Any(string.IsNullOrWhiteSpace))
                return new ReasonResult(400, "Name, e-mail, company, password and project are required");
            if (db.FindUserByEmail(info.Email) != null)
                return new ReasonResult(409, "This e-mail address is already in use");

            var organisation = new Organisation { Id = Guid.NewGuid(), Name = info.Company.Trim(), TimerEnabled = true };
            var project = new Project { Id = Guid.NewGuid(), OrganisationId = organisation.Id, Name = info.Project.Trim() };
            db.Organisations.Add(organisation);
            db.Users.Add(new User
            {
                Id = Guid.NewGuid(),
                OrganisationId = organisation.Id,
                Name = info.Name.Trim(),
                Email = info.Email.Trim(),
                Password = info.Password,
                Role = "Admin",
                ContractHours = 40,
            });
            db.Projects.Add(project);
            foreach (var name in new[] { info.Activity1, info.Activity2 }.Where(n => !string.IsNullOrWhiteSpace(n)))
                db.Activities.Add(new Activity { Id = Guid.NewGuid(), ProjectId = project.Id, Name = name.Trim() });
            return Results.Ok(new { Success = true, Message = (string)null });
        });
    }
}
