#!/usr/bin/env bash
# Starts the API on http://127.0.0.1:5080 (Cloud mode, Development). Secrets are made once, at
# random, and kept in .local/secrets.env: JwtSettings:Secret, Encryption:Key (it encrypts the
# tenants' connection strings, so it must outlive a restart) and the super admin's password. A
# fresh key pair is made at every start; its public half becomes LicenseSigning:PublicKeyPem and
# its private half is thrown away, so no licence key can verify. Extra arguments go to the API,
# e.g. --Deployment:Mode=Standalone.
set -euo pipefail
cd "$(dirname "$0")/.."
source scripts/postgres.sh

mkdir -p .local
if [ ! -f .local/secrets.env ]; then
    cat > .local/secrets.env <<SECRETS
export JwtSettings__Secret='$(openssl rand -base64 48)'
export Encryption__Key='$(openssl rand -base64 48)'
export SuperAdmin__Password='$(openssl rand -base64 12)'
SECRETS
fi
source .local/secrets.env

keys=$(mktemp -d)
openssl ecparam -name prime256v1 -genkey -noout -out "$keys/private.pem"
openssl ec -in "$keys/private.pem" -pubout -out "$keys/public.pem" 2>/dev/null
export LicenseSigning__PublicKeyPem="$(cat "$keys/public.pem")"
rm -rf "$keys"

echo "Super admin: superadmin@localhost / $SuperAdmin__Password"
export ASPNETCORE_ENVIRONMENT=Development
exec dotnet run --project 003_HRSystemApi -- --urls http://127.0.0.1:5080 "$@"
