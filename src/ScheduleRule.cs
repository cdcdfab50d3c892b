/*
 * Carries a schedule rule; MaxUsers exposes Priority under another name.
 */
using System;

internal record ScheduleRule(
    bool Enabled,
    DateOnly? StartDate,
    int? Priority,
    string Label)
{
    public int? MaxUsers => Priority;
}
