/* Test-side filler for Mono on Linux: the Windows system library d3d9.dll, which Diagnosis asks for the
   graphics adapters. Direct3DCreate9 answers that Direct3D 9 is not there, as on a machine without it. */
void *Direct3DCreate9(unsigned int sdkVersion)
{
    (void)sdkVersion;
    return 0;
}
